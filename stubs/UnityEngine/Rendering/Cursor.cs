// Stand-in for Unity's UnityEngine.Cursor: keeps the cursor image it is given; there is no pointer to show.
namespace UnityEngine
{
    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
            Hotspot = hotspot;
        }

        internal static Texture2D Texture { get; private set; }
        internal static Vector2 Hotspot { get; private set; }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
