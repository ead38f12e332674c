/*
 * Fades a renderer's material alpha between 0 and fadeMax over several frames. FadeIn, FadeOut and
 * SetTransparent each fetch the material, set the starting alpha and choose a direction. Update
 * then moves alpha by speed per second until it passes the target, with only one direction active
 * at a time.
 */
using UnityEngine;

public class Fade : MonoBehaviour
{

    public float fadeMax = 1;
    private float speed = 2;

    private bool fadingIn;
    private bool fadingOut;

    private Material material;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Update reads the material only while a flag is set, and only the public methods set
        // flags, after DetectMaterial has run.
        if (fadingIn)
        {
            if (material.color.a < fadeMax)
            {
                var newColor = material.color;
                // At the default speed of 1, a full fade from 0 to 1 lasts about one second.
                newColor.a += speed * Time.deltaTime;

                material.color = newColor;
            }
            else
            {
                fadingIn = false;
            }
        }

        if (fadingOut)
        {
            if (material.color.a > 0)
            {
                var newColor = material.color;
                newColor.a -= speed * Time.deltaTime;

                material.color = newColor;
            }
            else
            {
                fadingOut = false;
            }
        }

    }

    public void FadeIn(float fadeSpeed = 1)
    {
        DetectMaterial();

        var newColor = material.color;
        newColor.a = 0;
        material.color = newColor;

        // The parameter default of 1 replaces the field's initial value of 2 on every call.
        speed = fadeSpeed;
        fadingIn = true;
        fadingOut = false;
    }

    public void FadeOut(float fadeSpeed = 1)
    {
        DetectMaterial();

        var newColor = material.color;
        newColor.a = fadeMax;

        material.color = newColor;

        speed = fadeSpeed;
        fadingOut = true;
        fadingIn = false;
    }

    private void DetectMaterial()
    {
        // Renderer.material gives this renderer its own material instance, so the alpha change
        // does not reach other objects sharing the material.
        material = GetComponent<Renderer>().material;
    }

    public void SetTransparent()
    {
        DetectMaterial();

        var newColor = material.color;
        newColor.a = 0;
        material.color = newColor;

        // Clears both flags so a fade in progress cannot bring alpha back.
        fadingIn = false;
        fadingOut = false;
    }
}
