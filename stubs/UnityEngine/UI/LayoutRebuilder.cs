// Stand-in for Unity's UnityEngine.UI.LayoutRebuilder: no layout is computed here, so a rebuild does nothing.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
