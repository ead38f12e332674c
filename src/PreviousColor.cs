/*
 * Turns a horizontal touchpad swipe into one step through the Painter's color history. A swipe
 * counts once it moves more than 0.3 in touch x from where the touch began, and changed then
 * blocks further steps until the finger lifts.
 */
using UnityEngine;

public class PreviousColor : MonoBehaviour {

    Painter painter;

    private Vector2 lastTouch;

    private bool changed;
	// Use this for initialization
	void Start () {
        painter = GetComponent<Painter>();
	}
	
	// Update is called once per frame
	void Update () {

        if (GvrController.TouchDown || GvrController.ClickButtonDown)
            lastTouch = GvrController.TouchPos;

        if(GvrController.IsTouching && !changed)
        {
            var pos = GvrController.TouchPos;

            float swipe = lastTouch.x - pos.x;

            if(Mathf.Abs(swipe) > 0.3f)
            {
                lastTouch = GvrController.TouchPos;

                int add = -1;

                // Rising touch x gives +1, e.g. moving from 0.2 to 0.6 makes swipe -0.4 and
                // selects the next color.
                if (swipe < 0)
                    add = 1;

                painter.SelectPreviousColor(add);
                changed = true;
            }
        }

        if (GvrController.TouchUp)
            changed = false;
    }
}
