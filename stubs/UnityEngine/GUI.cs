// Plain stand-in for the Unity engine (not Unity's code): immediate-mode GUI labels (recorded, not drawn) and text settings.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUI
    {
        // Host: the last label drawn.
        public static string lastLabelText { get; private set; }

        public static void Label(Rect position, string text, GUIStyle style) { lastLabelText = text; }
    }
}
