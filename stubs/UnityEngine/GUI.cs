// Plain stand-in for the Unity engine (not Unity's code): immediate-mode GUI labels (recorded, not drawn) and text settings.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public bool richText = true;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
    }

    public class GUIContent
    {
        public string text = "";
        public string tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUI
    {
        public static Color color = Color.white;

        // Host: the last label drawn, its place and style.
        public static string lastLabelText { get; private set; }
        public static Rect lastLabelPosition { get; private set; }
        public static GUIStyle lastLabelStyle { get; private set; }

        public static void Label(Rect position, string text) { Label(position, text, null); }
        public static void Label(Rect position, GUIContent content) { Label(position, content != null ? content.text : null, null); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Label(position, content != null ? content.text : null, style); }
        public static void Label(Rect position, string text, GUIStyle style)
        {
            lastLabelText = text;
            lastLabelPosition = position;
            lastLabelStyle = style;
        }
    }
}
