/*
 * Runs the transition into and out of a coloring page. Show assigns the coloring's saved layers to
 * up to three renderers, snapshots them through Painter.Init, switches the music, and starts
 * Showing, which fades the layers in one after another and then brings up the palette and tools.
 * Close leaves picker mode, reverses the sequence in Closing, and saves the coloring once the page
 * is hidden. currentColoring, set by Show, is what Closing saves, so Close assumes Show ran first.
 */
using UnityEngine;
using System.Collections;

public class ColoringManager : MonoBehaviour
{

    public Fade[] fades;
    public GameObject coloringGameObject;

    public Renderer rendererBack;
    public Renderer rendererMiddle;
    public Renderer rendererFront;
    public GameObject coloringFrontGameObject;

    public Painter painter;
    public Animator animatorColorPalette;
    public Animator animatorTools;
    public MusicManager musicManager;

    private Coloring currentColoring;

    public bool ColoringDisplayed;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Close()
    {
        painter.Close();
        ColoringDisplayed = false;
        // ColoringDisplayed is cleared at once, before the animations end.
        StartCoroutine(Closing());
    }

    private IEnumerator Closing()
    {
        animatorTools.SetTrigger("hide");

        yield return new WaitForSeconds(0.2f);

        animatorColorPalette.SetTrigger("hide");

        fades[2].FadeOut();


        yield return new WaitForSeconds(0.2f);


        fades[1].FadeOut();

        yield return new WaitForSeconds(0.2f);

        fades[0].FadeOut();

        // Waits for the last fade before hiding the page; Save then writes the same texture
        // objects Show gave the renderers, which Painter painted into.
        yield return new WaitForSeconds(1f);

        coloringGameObject.SetActive(false);

        currentColoring.Save();
    }

    public void Show(Coloring coloring)
    {
        ColoringDisplayed = true;

        currentColoring = coloring;

        // Layer 0 goes to the back renderer and layer 1 to the middle; a third layer, if present,
        // goes to the front, which is hidden otherwise.
        var images = coloring.GetImages();

        rendererBack.material.mainTexture = images[0];
        rendererMiddle.material.mainTexture = images[1];

        if (images.Length > 2)
            rendererFront.material.mainTexture = images[2];

        coloringFrontGameObject.SetActive(images.Length > 2);

        var painter = coloringGameObject.GetComponent<Painter>();

        // Must follow the texture assignment, since Init copies the pixels of whatever textures
        // the renderers hold at that moment.
        painter.Init();

        // MusicManager notices the new clip and crossfades to it on its own.
        musicManager.clip = coloring.music;

        StartCoroutine(Showing());
    }

    private IEnumerator Showing()
    {
        // All layers start invisible so each fade-in begins from zero alpha; they then fade in
        // back, middle and front, 0.5 s apart.
        fades[0].SetTransparent();
        fades[1].SetTransparent();
        fades[2].SetTransparent();

        yield return new WaitForSeconds(2.5f);

        coloringGameObject.SetActive(true);


        fades[0].FadeIn();

        yield return new WaitForSeconds(0.5f);


        fades[1].FadeIn();

        yield return new WaitForSeconds(0.5f);


        fades[2].FadeIn();


        SelectLastButton();

        animatorColorPalette.SetTrigger("show");


        yield return new WaitForSeconds(0.2f);
        animatorTools.SetTrigger("show");
    }

    private void SelectLastButton()
    {
        // Reads the name Painter.ButtonColor stores, defaulting to ColorButton34 on first run;
        // GameObject.Find sees only active objects, so the palette buttons must be active here.
        var colorButtonName = PlayerPrefs.GetString("lastColorButton", "ColorButton34");
        var buttonSelected = GameObject.Find(colorButtonName).GetComponent<UnityEngine.UI.Button>();

        painter.ButtonColor(buttonSelected);
    }

}
