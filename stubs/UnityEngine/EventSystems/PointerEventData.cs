// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData: a pointer's place, button and targets (no pointer moves here unless code sets it).
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 delta { get; }
        public InputButton button { get; set; }
    }
}
