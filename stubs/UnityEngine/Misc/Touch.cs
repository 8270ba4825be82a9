// Stand-in for Unity's UnityEngine.Touch and TouchPhase: one finger on the screen.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }
}
