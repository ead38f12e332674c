/*
 * Holds one coloring's layer textures and persists them as PNG files under the app's persistent
 * data folder. Start must run before Save or GetImages, since it sets the folder path. GetImages
 * swaps in any saved copy for each layer, and Save writes the current layers back under the same
 * per-index names.
 */
using UnityEngine;
using System.IO;

public class Coloring : MonoBehaviour
{

    public string userName;
    public int version = 1;
    public Texture[] images;

    public AudioClip music;
    public int pack = 1;

    private string saveFolder;

    // Use this for initialization
    void Start()
    {
        // The path ends with a separator so file names can be appended directly.
        saveFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + "colorings" + Path.DirectorySeparatorChar;

        if (!Directory.Exists(saveFolder))
            Directory.CreateDirectory(saveFolder);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Save()
    {
        for (var i = 0; i < images.Length; i++)
        {
            var img = images[i] as Texture2D;

            var bytes = img.EncodeToPNG();
            var fileName = FileName(i);
            File.WriteAllBytes(saveFolder + fileName, bytes);
            Debug.Log("Coloring saved to " + saveFolder + fileName);
        }
    }

    private string FileName(int index)
    {
        // Names have no extension, e.g. userName "u", version 1 and index 2 give "u_1_2".
        return userName + "_" + version + "_" + index;
    }

    private Texture2D Load(int index)
    {
        var fileName = FileName(index);

        if (File.Exists(saveFolder + fileName))
        {
            var fileData = File.ReadAllBytes(saveFolder + fileName);
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's
            // dimensions.
            var tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
            tex.wrapMode = TextureWrapMode.Repeat;

            return tex;
        }

        return null;
    }

    public Texture[] GetImages()
    {
        // Replaces entries of the images array in place, so the loaded copies are also what Save
        // writes later; a layer with no file keeps its current texture.
        for (var i = 0; i < images.Length; i++)
        {
            var img = Load(i);

            if (img != null)
                images[i] = img;
        }

        return images;
    }

}
