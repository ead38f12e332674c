/*
 * Tests the coloring app end to end by sending text commands to a Scene and checking its status
 * line, layer pixels, buttons and saved files. The constructor gives each test a fresh save folder
 * and writes three 64 by 64 layers for Garden, House and Ocean into a temp folder. It then starts
 * a scene on them, so every test begins on the menu. Tests run one at a time because they share
 * static state such as Application.persistentDataPath, GameObject.Find and Player.running.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the scene that the start builds, on line drawings made here, with its own save folder.
public class JobTests
{
    /// <summary>
    /// Clear is default Color32, with all four channels zero, so it matches the transparent pixels
    /// of the middle and front layers.
    /// </summary>
    static readonly Color32 White = Color.white, Black = Color.black, Clear = default;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes its drawings into its own
    /// folder.
    /// </summary>
    readonly string art = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// The restart test replaces this with a second Start, so helpers read the field each time.
    /// </summary>
    Scene scene;

    public JobTests()
    {
        // Saves go to an empty folder, so any saved coloring found later was written by this test.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        foreach (var name in new[] { "Garden", "House", "Ocean" })
            for (var layer = 0; layer < 3; layer++)
            {
                var image = new Texture2D(64, 64);
                // Pixels go in row order: index i lands at x = i % 64, y = i / 64, so i = 2080 is
                // (32, 32), on both the back and middle lines.
                image.SetPixels32(Enumerable.Range(0, 64 * 64).Select(i => Art(layer, i % 64, i / 64)).ToArray());
                // Each file is named after the coloring and its layer index, with 0 the back
                // layer, as in Garden_0.png.
                File.WriteAllBytes(Path.Combine(art, name + "_" + layer + ".png"), image.EncodeToPNG());
            }
        scene = Start();
    }

    // Back: a black line at x = 32; middle: opaque above its black line at y = 32; front: a black box.
    static Color32 Art(int layer, int x, int y) => layer switch
    {
        0 => x == 32 ? Black : White,
        1 => y < 32 ? Clear : y == 32 ? Black : White,
        _ => x < 16 || x > 28 || y < 8 || y > 20 ? Clear : x == 16 || x == 28 || y == 8 || y == 20 ? Black : White,
    };

    Scene Start()
    {
        var started = new Scene(art);
        // The restart test calls this again with the same save folder, so the new scene loads what
        // the old one saved.
        started.Run("wait 1");
        return started;
    }

    string Open(string coloring)
    {
        scene.Run("press " + coloring);
        // The four-second wait covers the change of screen; the returned status line shows which
        // screen ended up open.
        return scene.Run("wait 4");
    }

    /// <summary>
    /// normalColor converts to Color32, so comparisons with the laser and pixels are made on byte
    /// channels.
    /// </summary>
    static Color32 ButtonColor(int n) => GameObject.Find("ColorButton" + n).GetComponent<Button>().colors.normalColor;

    /// <summary>
    /// Reads the texture the renderer shows, which is where fills land.
    /// </summary>
    static Color32 At(Renderer layer, int x, int y) => ((Texture2D)layer.material.mainTexture).GetPixel(x, y);

    Color32 Laser => scene.painter.laserPointer.laserColor;

    Renderer Back => scene.coloringManager.rendererBack;

    Renderer Front => scene.coloringManager.rendererFront;

    /// <summary>
    /// Fills the left half of the back layer, which holds (12, 25), with the current colour.
    /// </summary>
    void FillBack()
    {
        scene.Run("point -0.3 -0.1"); // front and middle are transparent there
        scene.Run("click");
    }

    [Fact]
    public void StartsOnTheMenu()
    {
        // The status line gives menu, coloring and store visibility, the laser colour and the
        // music clip.
        Assert.StartsWith("menu shown | coloring hidden | store hidden | laser #FFFFFF | music MenuMusic", scene.Run("wait 1"));
        Assert.All(scene.menu.colorings, coloring => Assert.Contains("show", coloring.GetComponent<Animator>().triggers));
        Assert.Contains("show", scene.menu.animatorLogo.triggers);
        Assert.False(scene.app.tooltipPainting.activeSelf);
        // Palette buttons go up to ColorButton113 and no further.
        Assert.NotNull(GameObject.Find("ColorButton113"));
        Assert.Null(GameObject.Find("ColorButton114"));
    }

    [Fact]
    public void OpensAFreeColoringAndFadesTheMusicOver()
    {
        var images = scene.menu.colorings[0].images.ToArray();
        // Right after the press the menu music still plays, but more quietly; GardenMusic is on
        // after the wait.
        scene.Run("press Garden");
        Assert.Equal("MenuMusic", scene.music.clip.name);
        Assert.True(scene.music.volume < 1);
        Assert.StartsWith("menu hidden | coloring shown | store hidden | laser #E9ABFF | music GardenMusic", scene.Run("wait 4"));
        Assert.Equal(images, new[] { Back, scene.coloringManager.rendererMiddle, Front }.Select(r => r.material.mainTexture));
        Assert.True(Back.material.color.a >= 1);
        // A freshly opened coloring starts with ColorButton34's colour, which is #E9ABFF.
        Assert.Equal(ButtonColor(34), Laser);
        Assert.Contains("show", scene.coloringManager.animatorColorPalette.triggers);
        Assert.Contains("show", scene.coloringManager.animatorTools.triggers);
        Assert.True(scene.app.tooltipPainting.activeSelf);
        Assert.False(scene.app.tooltipMenu.activeSelf);

        scene.Run("app");
        scene.Run("wait 4");
        Open("House");
        // In House the front renderer is off, and a fill still uses ColorButton34's colour.
        Assert.False(Front.gameObject.activeSelf);
        FillBack();
        Assert.Equal(ButtonColor(34), At(Back, 12, 25));
    }

    [Fact]
    public void LockedPackOpensTheStoreUntilTheStoreGrantsThePurchase()
    {
        // Ocean is locked, so a press shows the store at once, and a Buy with no granted purchase
        // leaves it locked.
        Assert.StartsWith("menu shown | coloring hidden | store shown", scene.Run("press Ocean"));
        scene.Run("press Buy");
        Assert.StartsWith("menu shown | coloring hidden | store shown", Open("Ocean"));
        Assert.True(scene.app.tooltipMenu.activeSelf);

        // Only after a granted purchase does Buy unlock Ocean.
        UnityPurchasing.GrantNextPurchase();
        scene.Run("press Buy");
        Assert.StartsWith("menu hidden | coloring shown", Open("Ocean"));
    }

    [Fact]
    public void ChoosesAColour()
    {
        Open("Garden");
        Assert.Contains("laser #5D5D5D", scene.Run("press ColorButton5"));
        Assert.True(GameObject.Find("ColorButton5").GetComponent<Outline>().enabled);
        Assert.False(GameObject.Find("ColorButton34").GetComponent<Outline>().enabled);
        Assert.Equal(ButtonColor(5), (Color32)scene.painter.materialRetile.color);
        Assert.Equal("ColorButton5", PlayerPrefs.GetString("lastColorButton", null));
    }

    [Fact]
    public void FillsTheRegionWithinTheBlackLinesOfTheFirstOpaqueLayer()
    {
        Open("Garden");
        scene.Run("press ColorButton60");
        // This point is inside the front box, so the fill stays within its black border at x 16 to
        // 28 and y 8 to 20. The clear outside and the back layer beneath are left as they were.
        scene.Run("point -0.16 -0.28");
        scene.Run("click");
        Assert.Equal(ButtonColor(60), At(Front, 21, 14));
        Assert.Equal(Black, At(Front, 16, 14));
        Assert.Equal(Clear, At(Front, 5, 5));
        Assert.Equal(White, At(Back, 21, 14));

        // The back line at x = 32 bounds the fill, so (21, 14) and (12, 60) take the colour while
        // (40, 25) stays white.
        FillBack();
        Assert.Equal(ButtonColor(60), At(Back, 21, 14));
        Assert.Equal(ButtonColor(60), At(Back, 12, 60));
        Assert.Equal(Black, At(Back, 32, 25));
        Assert.Equal(White, At(Back, 40, 25));
        Assert.Equal(Clear, At(scene.coloringManager.rendererMiddle, 12, 25));
    }

    [Fact]
    public void ClickingABlackLineOrTheChosenColourAddsNoStep()
    {
        Open("Garden");
        // This point is on the back layer's black line, so a click changes nothing and records no
        // step.
        scene.Run("point 0.008 -0.1");
        Assert.EndsWith("undo no | redo no", scene.Run("click"));
        Assert.Equal(Black, At(Back, 32, 25));

        FillBack();
        // Refilling a region with the colour it already has records nothing, so one undo empties
        // the history.
        scene.Run("click");
        Assert.EndsWith("undo no | redo yes", scene.Run("press Undo"));
    }

    [Fact]
    public void UndoesAndRedoesAFill()
    {
        Open("Garden");
        FillBack();
        Assert.EndsWith("undo no | redo yes", scene.Run("press Undo"));
        Assert.Equal(White, At(Back, 12, 25));
        Assert.EndsWith("undo yes | redo no", scene.Run("press Redo"));
        Assert.Equal(ButtonColor(34), At(Back, 12, 25));

        // A fill after an undo drops the undone step, so undo goes back to the fill before it.
        scene.Run("press ColorButton5");
        // The pointer is still at FillBack's point, so this refills the same region as a second
        // step.
        scene.Run("click");
        scene.Run("press Undo");
        scene.Run("press ColorButton60");
        scene.Run("click");
        scene.Run("press Undo");
        Assert.EndsWith("undo no | redo yes", scene.Run("press Undo"));
        Assert.Equal(White, At(Back, 12, 25));
    }

    [Fact]
    public void PicksTheColourOfThePointedPixel()
    {
        Open("Garden");
        scene.Run("press ColorButton60");
        FillBack();
        scene.Run("press ColorButton5");
        // The picker reads the pixel under the pointer, still at FillBack's point, so the laser
        // takes colour 60 and the picker closes after one click.
        scene.Run("press Picker");
        Assert.True(scene.painter.pickerGameObject.activeSelf);
        scene.Run("click");
        Assert.Equal(ButtonColor(60), Laser);
        Assert.False(scene.painter.pickerGameObject.activeSelf);
    }

    [Fact]
    public void ButtonByColorGivesTheExactOrNearestShownButton()
    {
        var palette = scene.painter.palette;
        var button = GameObject.Find("ColorButton40").GetComponent<Button>();
        var near = ButtonColor(40);
        // Lowering red by 3 gives a colour that no button has, so the lookup has to pick the
        // nearest one.
        near.r -= 3;
        Assert.Same(button, palette.ButtonByColor(ButtonColor(40)));
        Assert.Same(button, palette.ButtonByColor(near));
        Assert.NotSame(palette.buttonColor, palette.ButtonByColor(palette.buttonColor.colors.normalColor));
    }

    [Fact]
    public void ClearsThePaintedPixels()
    {
        Open("Garden");
        scene.Run("point -0.16 -0.28");
        scene.Run("click");
        FillBack();
        // Clear turns painted pixels back to white and empties the history, and the black lines
        // and clear pixels stay.
        scene.Run("press Clear");
        Assert.EndsWith("undo no | redo no", scene.Run("wait 0.1"));
        Assert.Equal(White, At(Front, 21, 14));
        Assert.Equal(White, At(Back, 12, 25));
        Assert.Equal(Black, At(Front, 16, 14));
        Assert.Equal(Clear, At(Front, 5, 5));
    }

    [Fact]
    public void SwipesThroughTheColoursUsedBothWays()
    {
        Open("Garden");
        scene.Run("press ColorButton5");
        // Horizontal swipes step through the colours used so far, 34 and 5 here. A second left
        // swipe wraps back to 5, and a right swipe steps the other way.
        scene.Run("swipe -0.4 0");
        Assert.Equal(ButtonColor(34), Laser);
        scene.Run("swipe -0.4 0");
        Assert.Equal(ButtonColor(5), Laser);
        scene.Run("swipe 0.4 0");
        Assert.Equal(ButtonColor(34), Laser);
    }

    [Fact]
    public void ZoomStopsAtItsLimitsAndResetsOnShow()
    {
        Open("Garden");
        // Vertical swipes move the drawing, clamped to y between -0.3 and 0.3, and a negative
        // swipe raises it.
        scene.Run("swipe 0 -0.5");
        Assert.Equal(0.3f, scene.drawing.localPosition.y, 3);
        scene.Run("swipe 0 0.5");
        scene.Run("swipe 0 0.5");
        Assert.Equal(-0.3f, scene.drawing.localPosition.y, 3);
        scene.Run("app");
        scene.Run("wait 4");
        Open("Garden");
        Assert.Equal(0f, scene.drawing.localPosition.y);
    }

    [Fact]
    public void BackToTheMenuKeepsTheWorkAfterARestart()
    {
        Open("Garden");
        FillBack();
        // Going back to the menu turns the laser white at once and saves the coloring in the save
        // folder.
        Assert.Contains("laser #FFFFFF", scene.Run("app"));
        Assert.StartsWith("menu shown | coloring hidden | store hidden | laser #FFFFFF | music MenuMusic", scene.Run("wait 4"));
        Assert.Contains("hide", scene.coloringManager.animatorTools.triggers);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "colorings", "Garden_1_0")));

        scene = Start();
        Open("Garden");
        Assert.Equal(ButtonColor(34), At(Back, 12, 25));
    }

    [Fact]
    public void BackButtonQuits()
    {
        // Back on the menu stops the player.
        scene.Run("back");
        Assert.False(Player.running);
    }
}
