// Stand-in for Unity's UnityEngine.UI.CanvasScaler: its scaling settings, kept (no canvas is scaled).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private Vector2 _referenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float _matchWidthOrHeight;

        protected CanvasScaler() { }

        public Vector2 referenceResolution { get => _referenceResolution; set => _referenceResolution = value; }
        public float matchWidthOrHeight { get => _matchWidthOrHeight; set => _matchWidthOrHeight = value; }

        /// <summary>Where the scaler would apply its settings to the canvas: nothing is scaled here.</summary>
        protected virtual void Handle() { }
    }
}
