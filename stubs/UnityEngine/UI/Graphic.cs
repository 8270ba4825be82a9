// Stand-in for Unity's UnityEngine.UI.Graphic: a UI element's colour, material and raycast flag, kept (nothing is drawn or laid out).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Material _material;
        [SerializeField] private bool _raycastTarget = true;

        protected Graphic() { }

        public virtual Color color { get => _color; set => _color = value; }

        public virtual Material material { get => _material; set => _material = value; }

        public virtual bool raycastTarget { get => _raycastTarget; set => _raycastTarget = value; }

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }
}
