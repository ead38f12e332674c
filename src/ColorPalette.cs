/*
 * Builds a 19-by-6 grid of palette buttons at startup by cloning a template button, and finds the
 * palette button closest to a given color. LoadColors computes the grid of colors, clones the
 * template once per cell under the template's parent, then hides the template so that
 * ButtonByColor only sees the clones. Button names run from ColorButton0 to ColorButton113 in
 * row-major order, so index = row * 19 + column.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPalette : MonoBehaviour {

	public Button buttonColor;
	private Transform cam;

	// Use this for initialization
	void Start () {
        LoadColors();
		cam = Camera.main.transform;
	}

    private void LoadColors()
    {
        float columns = 19;
        float rows = 6;

        Color[,] colors = new Color[(int)columns, (int)rows];

        // Row 0 is grays: value starts at 0.1 and rises by 1/19 per column, e.g. column 9 gives
        // 9/19 + 0.1 ≈ 0.57.
        for (int i = 0; i < columns; i++)
            colors[i, 0] = Color.HSVToRGB(0, 0, 1f * i / columns + 0.1f);

        // Row 1 sweeps hue across the columns at saturation 0.33 and full value, giving lighter
        // tints.
        for (int i = 0; i < columns; i++)
            colors[i, 1] = Color.HSVToRGB(1f * i / columns, 0.33f, 1f);

        // Rows 2 to 5 use full saturation with value (6 - j + 2) / 6, so row 2 is 1, row 3 is 5/6,
        // row 4 is 4/6 and row 5 is 0.5.
        for (int j = 2; j < rows; j++)
        {
            for (int i = 0; i < columns; i++)
            {
                colors[i, j] = Color.HSVToRGB(1f * i / columns, 1, 1f * (rows - j + 2) / rows);
            }
        }

        int index = 0;

        for (int j = 0; j < rows; j++)
        {
            for (int i = 0; i < columns; i++)
            {
                var button = Instantiate(buttonColor);
                // ColoringManager looks up the last selected button by this name, e.g.
                // ColorButton34 is row 1, column 15.
                button.name = "ColorButton" + index;
                index += 1;

                var normal = button.colors;
                normal.normalColor = colors[i, j];
                // Highlighted matches normal so pointing at a swatch does not change its shown
                // color; the outline takes the same color and is toggled on as the selection
                // marker.
                normal.highlightedColor = normal.normalColor;
                button.colors = normal;

                button.GetComponent<Outline>().effectColor = normal.normalColor;

                button.transform.SetParent(buttonColor.transform.parent);
                button.transform.localScale = Vector3.one;
                button.transform.localPosition = Vector3.zero;
                button.transform.SetAsLastSibling();
            }
        }

        // Done last because the clones copied the template's active state; once the template is
        // inactive, GetComponentsInChildren in ButtonByColor skips it.
        buttonColor.gameObject.SetActive(false);
    }

    public Button ButtonByColor(Color32 color)
    {
        var buttons = buttonColor.transform.parent.GetComponentsInChildren<Button>();

        Button selected = null;

        int diffMin = int.MaxValue;

        // Returns at once on an exact Color32 match; otherwise it keeps the first button with the
        // smallest distance, and it returns null only when there are no buttons.
        foreach (var button in buttons)
        {
            var normal = button.colors;
            var button_color = (Color32)normal.normalColor;

            if (button_color.Equals(color))
                return button;

            var diff = ColorDiff(color, button_color);

            if (diff < diffMin)
            {
                diffMin = diff;
                selected = button;
            }
            
        }

        return selected;
    }

    /// <summary>
    /// Euclidean distance in 0–255 RGB with alpha ignored, truncated to int: (255,0,0) against
    /// (250,3,4) gives sqrt(25+9+16) ≈ 7.07, so 7.
    /// </summary>
    private int ColorDiff(Color32 c1, Color32 c2)
    {
        return (int)Mathf.Sqrt(
            (c1.r - c2.r) * (c1.r - c2.r) +
            (c1.g - c2.g) * (c1.g - c2.g) +
            (c1.b - c2.b) * (c1.b - c2.b));
    }

	// Update is called once per frame
	void Update () {
	    
	}

	private void SetPositionRelativeToCamera() {
		// Places this object ahead of the camera at its own height, using the camera's forward
		// vector flattened onto the horizontal plane, and turns it to face away from the camera
		// along that line.
		float distance = 5f;

		Vector3 cameraForward = cam.forward;
		cameraForward.y = 0;

		Vector3 cameraForwardPosition = cam.position + cameraForward * distance;

		cameraForwardPosition.y = transform.position.y;

		transform.position = cameraForwardPosition;

		transform.forward = cameraForwardPosition - cam.position;
	}

}
