// Stand-in for Unity's UnityEngine.UI.ScrollRect: a scroll view component (nothing scrolls here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        protected ScrollRect() { }
    }
}
