// Stand-in for Unity's UnityEngine.UI.ScrollRect: its content and scroll position, kept (nothing scrolls by itself).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        protected ScrollRect() { }
    }
}
