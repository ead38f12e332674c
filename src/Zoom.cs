/*
 * Moves this object up and down with a vertical touchpad drag, within ±0.3 of its local origin,
 * and recenters it each time it is enabled. A drag must first exceed 0.5 in doubled units before
 * it takes effect; after that the object follows each frame's change.
 */
using UnityEngine;

public class Zoom : MonoBehaviour {

    private Vector2 lastTouch;
    private bool swiping;

    private float zoomMax = 0.3f;

    void OnEnable()
    {
        transform.localPosition = Vector3.zero;
    }

	// Update is called once per frame
	void Update () {

        if (GvrController.TouchDown || GvrController.ClickButtonDown)
        {
            lastTouch = GvrController.TouchPos;
            swiping = false;
        }

        if (GvrController.IsTouching)
        {
            var pos = GvrController.TouchPos;

            // The difference is doubled, so the 0.5 threshold is a 0.25 change in touch y; a
            // falling touch y moves the object up.
            float swipe = (lastTouch.y - pos.y) * 2;


            if (swiping)
            {
                // Clamps the step to the limit, e.g. at y = 0.25 a swipe of 0.1 becomes 0.05,
                // landing exactly on 0.3.
                if ((transform.localPosition.y + swipe) > zoomMax)
                {
                    swipe = zoomMax - transform.localPosition.y;
                }

                if ((transform.localPosition.y + swipe) < -zoomMax)
                {
                    swipe = -zoomMax - transform.localPosition.y;
                }


                transform.localPosition += new Vector3(0, swipe);
                // The reference moves every frame, so each step is only that frame's change in
                // touch position.
                lastTouch = pos;
            }
            else if (Mathf.Abs(swipe) > 0.5f)
            {
                swiping = true;
                // Resets the reference so the threshold distance itself is not applied as
                // movement.
                lastTouch = GvrController.TouchPos;
            }
        }

	}
}
