// The start: plays Unity's part. It builds the scene in code, setting every public field as the scene
// file would, runs the player loop and turns typed commands into what the controller and the UI would
// deliver, printing after each one line of what the headset shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public AppManager app;
    public MenuManager menu;
    public ColoringManager coloringManager;
    public Painter painter;
    public Store store;
    public AudioSource music;
    public Transform drawing;
    /// <summary>
    /// Maps the names of tool and store buttons to their handlers. Press uses it for any button
    /// that is neither a coloring nor a color button, so a name missing here throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<string, Action> actions;

    public static void Main(string[] args)
    {
        // The art folder is the first argument, or else example/art under the working directory.
        var scene = new Scene(args.Length > 0 ? args[0] : Path.Combine("example", "art"));
        string line;
        // Stops at the end of input or when Player.running turns false, which Application.Quit
        // does. Each command prints one screen line.
        while (Player.running && (line = Console.ReadLine()) != null)
            Console.WriteLine(scene.Run(line));
    }

    public Scene(string art)
    {
        // Must come first: it empties GameObject.all and the frame state, so every object made
        // below belongs to this scene alone.
        Player.Load();
        GvrArmModel.Instance.pointerPosition = new Vector3(0, 0, -1);
        new GameObject("Camera").AddComponent<Camera>();
        store = new GameObject("Store").AddComponent<Store>();
        music = new GameObject("Music").AddComponent<AudioSource>();
        music.clip = new AudioClip { name = "MenuMusic" };
        var musicManager = music.gameObject.AddComponent<MusicManager>();

        menu = Add<MenuManager>("Menu", null);
        menu.musicManager = musicManager;
        menu.music = music.clip;
        menu.menuGameObject = Child("Menu3D", menu.transform);
        menu.fades = new[] { Quad("Floor", menu.menuGameObject).GetComponent<Fade>(), Quad("Sky", menu.menuGameObject).GetComponent<Fade>() };
        menu.gui = Add<Canvas>("GUI", menu.transform);
        // Each tuple is a name, a pack and a count of layer images. Garden with 3 loads
        // Garden_0.png to Garden_2.png from the art folder, and a missing file throws out of the
        // constructor.
        foreach (var (userName, pack, layers) in new[] { ("Garden", 0, 3), ("House", 0, 2), ("Ocean", 1, 3) })
        {
            var coloring = Add<Coloring>(userName, menu.gui.transform);
            // The Button lets Press find this object, and the Coloring on it then sends the press
            // to app.ButtonColoring.
            coloring.gameObject.AddComponent<Animator>();
            coloring.gameObject.AddComponent<Button>();
            coloring.userName = userName;
            coloring.pack = pack;
            coloring.music = new AudioClip { name = userName + "Music" };
            coloring.images = Enumerable.Range(0, layers).Select(i => LoadImage(Path.Combine(art, userName + "_" + i + ".png"))).ToArray();
        }
        menu.animatorLogo = Add<Animator>("Logo", menu.gui.transform);
        menu.storeGameObject = Child("StoreUI", menu.transform);
        Add<Button>("Buy", menu.storeGameObject.transform);
        // Hidden at the start, and GameObject.Find skips objects that are not active in hierarchy,
        // so a press of Buy does nothing while the store stays hidden.
        menu.storeGameObject.SetActive(false);

        var coloringObject = new GameObject("Coloring");
        painter = coloringObject.AddComponent<Painter>();
        coloringObject.AddComponent<PreviousColor>();
        drawing = Add<Zoom>("Drawing", coloringObject.transform).transform;
        coloringManager = Add<ColoringManager>("ColoringManager", null);
        coloringManager.coloringGameObject = coloringObject;
        // Three stacked quads: back at z 0.02 on layer 10, middle at 0.01 on layer 9, front at 0
        // on layer 8. Physics.Raycast filters by layer, so a mask can single one out.
        coloringManager.rendererBack = Quad("Back", drawing.gameObject, 10, 0.02f);
        coloringManager.rendererMiddle = Quad("Middle", drawing.gameObject, 9, 0.01f);
        coloringManager.rendererFront = Quad("Front", drawing.gameObject, 8, 0);
        coloringManager.coloringFrontGameObject = coloringManager.rendererFront.gameObject;
        coloringManager.fades = new[] { coloringManager.rendererBack, coloringManager.rendererMiddle, coloringManager.rendererFront }.Select(r => r.GetComponent<Fade>()).ToArray();
        coloringManager.painter = painter;
        coloringManager.musicManager = musicManager;
        // Starts inactive, so Player.Frame gives no Awake, Start or Update to its behaviours, or
        // to those under Drawing, until something activates it.
        coloringObject.SetActive(false);

        painter.palette = Add<ColorPalette>("Palette", coloringManager.transform);
        coloringManager.animatorColorPalette = painter.palette.gameObject.AddComponent<Animator>();
        painter.palette.buttonColor = Add<Button>("ColorButton", Child("Container", painter.palette.transform).transform);
        painter.palette.buttonColor.gameObject.AddComponent<Outline>();
        var tools = Child("Tools", coloringManager.transform);
        coloringManager.animatorTools = tools.AddComponent<Animator>();
        painter.buttonUndo = Add<Button>("Undo", tools.transform);
        painter.buttonRedo = Add<Button>("Redo", tools.transform);
        painter.buttonUndo.interactable = painter.buttonRedo.interactable = false;
        Add<Button>("Picker", tools.transform);
        Add<Button>("Clear", tools.transform);
        painter.pickerGameObject = Child("PickerOn", tools.transform);
        painter.laserPointer = Add<GvrLaserPointer>("Laser", null);
        painter.laserPointer.laserColor = Color.white;
        painter.materialRetile = new Material();
        painter.buttonClickImportant = Add<AudioSource>("ClickSound", coloringManager.transform);

        app = Add<AppManager>("App", null);
        app.coloringManager = coloringManager;
        app.menuManager = menu;
        app.painter = painter;
        app.store = store;
        app.tooltipMenu = Child("TooltipMenu", null);
        app.tooltipPainting = Child("TooltipPainting", null);

        actions = new Dictionary<string, Action>
        {
            ["Undo"] = painter.ButtonUndo,
            ["Redo"] = painter.ButtonRedo,
            ["Picker"] = painter.ButtonPicker,
            ["Clear"] = painter.ButtonClear,
            ["Buy"] = store.Purchase,
        };
        // Runs a first frame, so each active behaviour has had Awake, OnEnable and Start before
        // the first command.
        Frame();
    }

    static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        return child;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new() => Child(name, parent).AddComponent<T>();

    /// <summary>
    /// The MeshCollider makes the quad a target for Physics.Raycast, and the Fade is what the fades
    /// arrays pick up.
    /// </summary>
    static Renderer Quad(string name, GameObject parent, int layer = 0, float z = 0)
    {
        var quad = Child(name, parent.transform);
        quad.layer = layer;
        quad.transform.localPosition = new Vector3(0, 0, z);
        quad.AddComponent<MeshCollider>();
        quad.AddComponent<Fade>();
        return quad.AddComponent<MeshRenderer>();
    }

    static Texture2D LoadImage(string path)
    {
        // The 2 by 2 size does not last: LoadImage sets width, height and pixels from the PNG.
        var image = new Texture2D(2, 2);
        image.LoadImage(File.ReadAllBytes(path));
        return image;
    }

    public string Run(string command)
    {
        // Empty entries are dropped, so an empty line has no first word, matches no case and only
        // runs the three closing frames.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Invariant culture reads 0.5 the same under any locale. A missing or malformed number
        // throws.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case "press":
                Press(words[1]);
                break;
            case "point":
                GvrArmModel.Instance.pointerPosition = new Vector3(Number(1), Number(2), -1);
                break;
            case "click":
                // Set for one frame only: Frame clears them after Player.Frame, so only the first
                // closing frame sees the click.
                GvrController.ClickButton = GvrController.ClickButtonDown = true;
                break;
            case "app":
                GvrController.AppButtonUp = true;
                break;
            case "back":
                GvrViewer.Instance.BackButtonPressed = true;
                break;
            case "swipe":
                // Eleven frames move TouchPos in tenths from the centre to the centre plus the
                // offset: swipe 0.3 0 goes from (0.5, 0.5) to (0.8, 0.5) in steps of 0.03.
                // TouchDown is cleared after the first of those frames.
                GvrController.IsTouching = GvrController.TouchDown = true;
                for (var step = 0; step <= 10; step++)
                {
                    GvrController.TouchPos = new Vector2(0.5f + Number(1) * step / 10, 0.5f + Number(2) * step / 10);
                    Frame();
                }
                GvrController.IsTouching = false;
                GvrController.TouchUp = true;
                break;
            case "wait":
                // Seconds are counted at 60 frames each, so wait 0.5 runs 30 frames before the
                // closing three.
                for (var frame = 0; frame < Number(1) * 60; frame++)
                    Frame();
                break;
        }
        // The input's frame, and two more: a fill is done by then.
        for (var frame = 0; frame < 3; frame++)
            Frame();
        return Screen();
    }

    void Press(string name)
    {
        // Find returns the first object of that name that is active in hierarchy. An absent,
        // hidden, non-button or non-interactable target is ignored without error.
        var button = GameObject.Find(name)?.GetComponent<Button>();
        if (button == null || !button.interactable)
            return;
        // The checks go in order: coloring buttons, then any name starting with ColorButton (which
        // also catches clones named ColorButton(Clone)), then the actions table.
        if (button.GetComponent<Coloring>() is Coloring coloring)
            app.ButtonColoring(coloring);
        else if (name.StartsWith("ColorButton"))
            painter.ButtonColor(button);
        else
            actions[name]();
    }

    void Frame()
    {
        if (!Player.running)
            return;
        Player.Frame();
        // Cleared after the frame so these act as one-frame events. IsTouching and TouchPos stay
        // as they are until Run changes them.
        GvrController.ClickButton = GvrController.ClickButtonDown = GvrController.AppButtonUp = false;
        GvrController.TouchDown = GvrController.TouchUp = GvrViewer.Instance.BackButtonPressed = false;
    }

    public string Screen()
    {
        // activeSelf reports the object's own flag, even when a parent is hidden.
        string Shown(GameObject o) => o.activeSelf ? "shown" : "hidden";
        string Available(Button b) => b.interactable ? "yes" : "no";
        // Color32 turns each channel into a byte from 0 to 255, so white prints as #FFFFFF.
        Color32 laser = painter.laserPointer.laserColor;
        return $"menu {Shown(menu.menuGameObject)} | coloring {Shown(coloringManager.coloringGameObject)} | store {Shown(menu.storeGameObject)}"
            + $" | laser #{laser.r:X2}{laser.g:X2}{laser.b:X2} | music {music.clip.name} | undo {Available(painter.buttonUndo)} | redo {Available(painter.buttonRedo)}";
    }
}
