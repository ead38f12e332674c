// Stand-in for Unity's UI (namespace UnityEngine.UI), a host this machine lacks: only the members that
// src/ and the start call. The start delivers the presses.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor;
    }

    public class Button : Behaviour
    {
        public ColorBlock colors;
        public bool interactable = true;
    }

    public class Outline : Behaviour
    {
        public Color effectColor;
    }
}
