/*
 * Switches the app between the coloring menu and a painting view, toggling which tooltip is
 * visible and restoring the painter's laser color and white retile tint on return to the menu. A
 * coloring opens only if the store reports its pack purchased; otherwise the store menu is shown.
 * Escape or the viewer's back button quits the app.
 */
using UnityEngine;

using UnityEngine.UI;

public class AppManager : MonoBehaviour {
    public ColoringManager coloringManager;
    public MenuManager menuManager;
    public Painter painter;
    public Store store;
    public GameObject tooltipMenu;
    public GameObject tooltipPainting;
    /// <summary>
    /// Captured in Start before the first reset, so ResetPointerColor restores this value each time
    /// the menu is shown.
    /// </summary>
    private Color colorLaserOriginal;

    private void Start () {
        this.colorLaserOriginal = this.painter.laserPointer.laserColor;
        this.ResetPointerColor ();
        this.tooltipPainting.SetActive (false);
    }

    private void ResetPointerColor () {
        this.painter.laserPointer.laserColor = this.colorLaserOriginal;
        this.painter.materialRetile.color = Color.white;
    }

    private void Update () {
        // The app button returns to the menu only while a coloring is displayed.
        if (GvrController.AppButtonUp && coloringManager.ColoringDisplayed) {
            this.ShowMenu ();
        }

        if (Input.GetKeyUp (KeyCode.Escape) || GvrViewer.Instance.BackButtonPressed) {
            Application.Quit ();
        }
    }

    public void ButtonColoring (Coloring coloring) {
        this.ShowColoring (coloring);
    }

    public void ShowColoring (Coloring coloring) {
        var hasPurchased = this.store.IsPackPurchased (coloring.pack);
        if (hasPurchased) {
            this.coloringManager.Show (coloring);
            this.menuManager.Close (coloring);
            this.tooltipPainting.SetActive (true);
            this.tooltipMenu.SetActive (false);
        } else {
            this.menuManager.ShowStore ();
        }
    }

    public void ShowMenu () {
        this.coloringManager.Close ();
        this.menuManager.Show ();
        this.ResetPointerColor ();
        this.tooltipPainting.SetActive (false);
        this.tooltipMenu.SetActive (true);
    }
}
