/*
 * Animates the main menu in and out. Start gathers the Coloring components under this object and
 * shows their cards. Close hides the cards, selected one first, while fading the menu out and
 * finally deactivating it. Show restores the menu music, fades the menu back in and replays the
 * card animation. The colorings array keeps child order, which sets the order in which cards
 * appear and the reverse order in which they leave.
 */
using UnityEngine;
using System.Collections;

public class MenuManager : MonoBehaviour
{

    public Fade[] fades;
    public GameObject menuGameObject;
    public Canvas gui;
    public Coloring[] colorings;
    public Animator animatorLogo;
    public GameObject storeGameObject;

    public MusicManager musicManager;
    public AudioClip music;

    // Use this for initialization
    void Start()
    {
        colorings = GetComponentsInChildren<Coloring>();

        StartCoroutine(ShowingGUI());
    }


    public void Close(Coloring selectedColoring)
    {
        // Does not open the coloring; the selected card is only passed on so it hides first.
        StartCoroutine(Closing(selectedColoring));
    }

    private IEnumerator Closing(Coloring selectedColoring)
    {
        // Started as its own coroutine so the card animations run alongside the fades below.
        StartCoroutine(ClosingGUI(selectedColoring));


        fades[1].FadeOut();

        yield return new WaitForSeconds(0.2f);

        fades[0].FadeOut();

        // The menu object is turned off 2.2 s after closing begins.
        yield return new WaitForSeconds(2f);

        menuGameObject.SetActive(false);
    }

    public void Show()
    {
        StartCoroutine(Showing());
    }

    public void ShowStore()
    {
        storeGameObject.SetActive(true);
    }

    private IEnumerator Showing()
    {
        musicManager.clip = music;


        // Delay before the menu reappears, while MusicManager crossfades to the menu clip.
        yield return new WaitForSeconds(2.5f);

        menuGameObject.SetActive(true);

        fades[0].FadeIn();
        fades[1].FadeIn();

        yield return new WaitForSeconds(0.5f);

        gui.gameObject.SetActive(true);

        StartCoroutine(ShowingGUI());
    }

    private IEnumerator ShowingGUI()
    {
        yield return new WaitForSeconds(0.5f);

        foreach (var coloring in colorings)
        {
            var animator = coloring.GetComponent<Animator>();

            animator.enabled = true;
            animator.SetTrigger("show");

            // Cards appear 0.1 s apart, and the logo follows the last one.
            yield return new WaitForSeconds(0.1f);
        }

        animatorLogo.SetTrigger("show");
    }

    private IEnumerator ClosingGUI(Coloring selectedColoring)
    {
        HideColoring(selectedColoring);

        yield return new WaitForSeconds(0.1f);

        // After the selected card, the others hide in reverse order, 0.1 s apart; with n colorings
        // the logo hides about 0.1 × n s after the start.
        for (int i = colorings.Length - 1; i >= 0; i--)
        {
            var coloring = colorings[i];

            if (coloring != selectedColoring)
            {
                HideColoring(coloring);
                yield return new WaitForSeconds(0.1f);
            }
        }

        animatorLogo.SetTrigger("hide");


        yield return new WaitForSeconds(1f);

        gui.gameObject.SetActive(false);
    }

    private void HideColoring(Coloring coloring)
    {
        var animator = coloring.GetComponent<Animator>();
        animator.SetTrigger("hide");
    }
}
