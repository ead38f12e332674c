/*
 * Paint-bucket coloring of the textured meshes under this object, aimed with a Google VR
 * controller ray. Init copies each renderer's pixels into the pixels dictionary, and every later
 * fill, undo, redo and clear edits those arrays and uploads them back to the texture. Fills and
 * clears run through CielaSpike Ninja coroutines: the region search runs off the main thread and
 * the texture upload runs on Unity's main thread. The filling flag is set before each such
 * coroutine and cleared at its end, and new fills, undo, redo and clear are refused while it is
 * set. Palette selection keeps a history of buttons that a touchpad swipe can cycle through.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CielaSpike;

public class Painter : MonoBehaviour
{

    /// <summary>
    /// Per-renderer pixel snapshot, row-major with row 0 at the bottom, so index = y * width + x;
    /// Fill and ClearTextures edit these arrays in place.
    /// </summary>
    private Dictionary<Renderer, Color32[]> pixels;

    public GvrLaserPointer laserPointer;
    public Material materialRetile;
    public Button buttonUndo;
    public Button buttonRedo;
    public AudioSource buttonClickImportant;

    private Color32 selectedColor = Color.red;
    private Button selectedColorButton;
    /// <summary>
    /// Each palette button enters once, in the order it was first chosen;
    /// selectedColorButtonHistoryIndex points at the current one.
    /// </summary>
    private List<Button> selectedColorButtonHistory = new List<Button>();
    private int selectedColorButtonHistoryIndex;

    private bool filling;

    /// <summary>
    /// One fill, stored as a seed point plus the colors before and after, which is enough to replay
    /// it in either direction.
    /// </summary>
    private struct Step
    {
        public Renderer renderer;
        public Color32 colorFrom;
        public Color32 colorTo;
        public int x;
        public int y;
    }

    private List<Step> steps;
    /// <summary>
    /// Index of the last applied step; -1 means there is nothing to undo, and steps after it are
    /// redo entries.
    /// </summary>
    private int currentStep = -1;

    public ColorPalette palette;

    public GameObject pickerGameObject;
    private bool picker;

    // Use this for initialization
    public void Init()
    {
        pixels = new Dictionary<Renderer, Color32[]>();

        // Passing true includes inactive renderers, so a hidden front layer still gets a snapshot.
        var renderers = GetComponentsInChildren<MeshRenderer>(true);

        foreach (var renderer in renderers)
        {
            var tex = renderer.material.mainTexture as Texture2D;

            if (tex != null)
                pixels.Add(renderer, tex.GetPixels32());
        }

        ResetSteps();

    }

    public void Close()
    {
        // ButtonPicker toggles the mode, so this call turns picker mode off.
        if (picker)
            ButtonPicker();
    }

    // Update is called once per frame
    void Update()
    {
        var pointerDirection = GvrArmModel.Instance.pointerRotation * Vector3.forward;


        RaycastHit hit;

        var ray = new Ray(GvrArmModel.Instance.pointerPosition, pointerDirection);

        // Tests layers 8, 9 and 10 one at a time in that order; a hit on a transparent texel falls
        // through to the next layer, and the first opaque hit ends the search.
        for (var i = 8; i < 11; i++)
        {
            int mask = 1 << i;

            if (!Physics.Raycast(ray, out hit, 100, mask))
                continue;

            var renderer = hit.transform.GetComponent<Renderer>();
            var meshCollider = hit.collider as MeshCollider;
            // textureCoord is only filled in for MeshCollider hits, hence the check.
            if (renderer == null || renderer.sharedMaterial == null ||
                renderer.sharedMaterial.mainTexture == null || meshCollider == null)
                continue;

            var tex = renderer.material.mainTexture as Texture2D;

            var pixelUV = hit.textureCoord;
            // UV values from 0 to 1 are scaled to texel indices and truncated, e.g. u = 0.5 on a
            // 1024-wide texture gives x = 512.
            pixelUV.x *= tex.width;
            pixelUV.y *= tex.height;

            Color32 color = tex.GetPixel((int)pixelUV.x, (int)pixelUV.y);

            if (color.a != 0)
            {
                laserPointer.maxReticleDistance = hit.distance;

                if (!filling)
                {

                    if ((Input.GetMouseButtonDown(0)) || GvrController.ClickButton)
                    {
                        // Clicking a region already in the selected color, or a black outline,
                        // does nothing; black is the boundary Fill stops at.
                        if (!color.Equals(selectedColor) && (Color)color != Color.black)
                        {
                            buttonClickImportant.Play();

                            if (picker)
                            {
                                // In picker mode the click chooses the palette color nearest the
                                // touched texel instead of painting.
                                SelectColor(color);
                            }
                            else
                            {
                                filling = true;

                                var step = new Step();
                                step.colorFrom = color;
                                step.colorTo = selectedColor;
                                step.renderer = renderer;
                                step.x = (int)pixelUV.x;
                                step.y = (int)pixelUV.y;

                                // A new fill discards any redo steps beyond currentStep, e.g. with
                                // 5 steps and currentStep 2, steps 3 and 4 are removed and the new
                                // step is added at index 3.
                                steps.RemoveRange(currentStep + 1, steps.Count - currentStep - 1);
                                steps.Add(step);

                                currentStep = steps.Count - 1;

                                buttonUndo.interactable = true;
                                buttonRedo.interactable = false;

                                var col = pixels[renderer];
                                // Passes the snapshot rather than freshly read texture pixels, so
                                // the fill builds on every earlier edit.
                                this.StartCoroutineAsync(Fill(tex, tex.width, tex.height, col, (int)pixelUV.x, (int)pixelUV.y, selectedColor));
                            }
                        }
                    }
                }
                break;
            }
        }

    }

    private void ResetSteps()
    {
        steps = new List<Step>();
        currentStep = -1;
        buttonUndo.interactable = false;
        buttonRedo.interactable = false;
    }

    /// <summary>
    /// Fills the 4-connected region of non-black pixels around (x, y) using the snapshot pix, so
    /// the region depends only on black outlines, not on current colors. That is why undo and redo
    /// can replay a step by refilling from the same seed with colorFrom or colorTo. The search
    /// covers pixels with 0 &lt; x &lt; width and 0 &lt; y &lt; height.
    /// </summary>
    private IEnumerator Fill(Texture2D tex, int width, int height, Color32[] pix, int x, int y, Color color)
    {
        bool[,] fill = new bool[width, height];

        // This local stack of pending points hides the pixels field within this method.
        Stack<Vector2> pixels = new Stack<Vector2>();

        var pt = new Vector2(x, y);
        pixels.Push(pt);

        int filledCount = 0;

        while (pixels.Count > 0)
        {
            var p = pixels.Pop();
            var px = (int)p.x;
            var py = (int)p.y;

            if (px < width && px > 0 && py < height && py > 0)
            {
                // check if pixel is black
                bool shouldFill = (Color)pix[py * width + px] != Color.black;

                // fill marks visited pixels so each one pushes its neighbours only once, which
                // keeps the loop finite.
                if (shouldFill && !fill[px, py])
                {
                    fill[px, py] = true;
                    filledCount += 1;

                    pixels.Push(new Vector2(px - 1, py));
                    pixels.Push(new Vector2(px + 1, py));
                    pixels.Push(new Vector2(px, py - 1));
                    pixels.Push(new Vector2(px, py + 1));
                }
            }
        }

        // Switches to Unity's main thread, since the Texture2D calls below are made only there.
        yield return Ninja.JumpToUnity;


        float border = 10;

        for (int i = 0; i < width; i++)
        {
            for (int k = 0; k < height; k++)
            {
                if (fill[i, k])
                {
                    var newColor = color;
                    // Near the left, right and low edges, a region that reaches the edge at that
                    // row or column fades out with alpha = distance / 10, e.g. i = 5 gives 0.5,
                    // and on a 1024-wide texture i = 1020 gives 0.4; corners take the smaller
                    // value.
                    if (i < border && fill[1, k])
                        newColor.a = i / border;

                    if (i > (width - border) && fill[width - 1, k])
                        newColor.a = Mathf.Min(newColor.a, (width - i) / border);

                    if (k < border && fill[i, 1])
                        newColor.a = Mathf.Min(newColor.a, k / border);

                    pix[k * width + i] = newColor;
                }
            }
        }


        tex.SetPixels32(pix);
        tex.Apply();
        // Cleared only after the texture upload, so no other edit overlaps this one.
        filling = false;

        yield return Ninja.JumpBack;
    }

    public void ButtonColor(Button button)
    {
        if (selectedColorButton != null)
        {
            selectedColorButton.GetComponent<Outline>().enabled = false;
        }

        selectedColor = button.colors.normalColor;
        selectedColorButton = button;

        selectedColorButton.GetComponent<Outline>().enabled = true;

        // The retile material and the laser share the selected color, and the laser's copy is
        // forced opaque.
        materialRetile.color = selectedColor;

        var laserColor = (Color)selectedColor;
        laserColor.a = 1;

        laserPointer.laserColor = laserColor;

        // ColoringManager reads this key to reselect the button next time.
        PlayerPrefs.SetString("lastColorButton", button.name);

        // Reselecting a button already in the history leaves the history index unchanged.
        if (!selectedColorButtonHistory.Contains(button))
        {
            selectedColorButtonHistory.Add(button);
            selectedColorButtonHistoryIndex = selectedColorButtonHistory.Count - 1;
        }

        // Any choice of color, including one made through the picker, exits picker mode.
        picker = false;
        pickerGameObject.SetActive(picker);
    }

    public void SelectColor(Color32 color)
    {
        if (!selectedColor.Equals(color))
        {
            // Uses the nearest palette match, so a texel color that is not in the palette still
            // picks a button.
            var button = palette.ButtonByColor(color);

            if (button != null)
                ButtonColor(button);
        }

    }

    public void ButtonUndo()
    {
        if (filling)
            return;

        // Relies on the Undo button being disabled while currentStep is -1.
        var step = steps[currentStep];

        ApplyStep(step, step.colorFrom);

        currentStep -= 1;

        buttonUndo.interactable = currentStep >= 0;
        buttonRedo.interactable = true;

    }

    public void ButtonRedo()
    {
        if (filling)
            return;

        // Relies on the Redo button being disabled when currentStep is already the last step.
        currentStep += 1;

        var step = steps[currentStep];

        ApplyStep(step, step.colorTo);

        buttonUndo.interactable = true;
        buttonRedo.interactable = currentStep < (steps.Count - 1);
    }

    public void ButtonPicker()
    {
        picker = !picker;

        pickerGameObject.SetActive(picker);
    }

    private void ApplyStep(Step step, Color32 color)
    {
        var col = pixels[step.renderer];

        var tex = step.renderer.material.mainTexture as Texture2D;

        filling = true;
        this.StartCoroutineAsync(Fill(tex, tex.width, tex.height, col, step.x, step.y, color));
    }

    public void ButtonClear()
    {
        if (filling)
            return;

        filling = true;
        this.StartCoroutineAsync(ClearTextures());
    }

    private IEnumerator ClearTextures()
    {
        // GetComponentsInChildren is called on the main thread; each texture is then whitened on
        // the background thread and uploaded on the main thread.
        yield return Ninja.JumpToUnity;

        var renderers = GetComponentsInChildren<MeshRenderer>();

        foreach (var renderer in renderers)
        {
            var tex = renderer.material.mainTexture as Texture2D;

            if (tex != null)
            {
                yield return Ninja.JumpBack;

                var pxls = pixels[renderer];
                for (var i = 0; i < pxls.Length; i++)
                {
                    // Whitens every opaque non-black pixel, leaving outlines and transparent areas
                    // as they were.
                    if ((pxls[i].a != 0) && ((Color)pxls[i] != Color.black))
                    {
                        pxls[i] = Color.white;
                    }
                }
                pixels[renderer] = pxls;

                yield return Ninja.JumpToUnity;
                tex.SetPixels32(pxls);
                tex.Apply();
            }
        }

        // Clearing cannot be undone, because the step history is emptied.
        ResetSteps();
        filling = false;
    }

    public void SelectPreviousColor(int add)
    {
        if (selectedColorButtonHistory.Count > 1)
        {
            int idx = selectedColorButtonHistoryIndex + add;

            // Wraps both ways, e.g. with 3 entries at index 0, add -1 gives 2, and at index 2, add
            // 1 gives 0.
            if (idx < 0)
                idx = selectedColorButtonHistory.Count - 1;

            if (idx >= selectedColorButtonHistory.Count)
                idx = 0;

            ButtonColor(selectedColorButtonHistory[idx]);
            selectedColorButtonHistoryIndex = idx;
        }
    }
}
