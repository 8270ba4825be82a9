// Stand-in for Unity's UnityEngine.Cursor: there is no pointer to show, so a cursor image changes nothing.
namespace UnityEngine
{
    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum CursorMode
    {
        Auto = 0
    }
}
