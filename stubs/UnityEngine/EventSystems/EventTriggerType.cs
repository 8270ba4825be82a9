// Stand-in for Unity's UnityEngine.EventSystems.EventTriggerType (the events an EventTrigger here receives).
namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Select = 9,
        Deselect = 10,
        Move = 11,
        Submit = 15
    }
}
