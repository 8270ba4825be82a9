// Stand-in for Unity's immediate-mode UnityEngine.GUI and GUILayout: nothing is drawn and no button is ever clicked.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static GUISkin skin { get; } = new GUISkin();
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
    }

    public class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public sealed class GUILayoutOption
    {
    }

    public sealed class GUISkin : ScriptableObject
    {
        private readonly Dictionary<string, GUIStyle> _styles = new Dictionary<string, GUIStyle>();

        /// <summary>The skin's own style of that name (made on first ask).</summary>
        public GUIStyle GetStyle(string styleName)
        {
            if (!_styles.TryGetValue(styleName, out GUIStyle style)) _styles[styleName] = style = new GUIStyle { name = styleName };
            return style;
        }
    }

    public sealed class GUIStyle
    {
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        /// <summary>The height of a line of text (the font size; 13 for the default font).</summary>
        public float lineHeight => fontSize > 0 ? fontSize : 13f;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }
}
