// Stand-in for Unity's UnityEngine.UI.VerticalLayoutGroup: a layout component with no layout pass here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutGroup : UIBehaviour
    {
        protected VerticalLayoutGroup() { }
    }
}
