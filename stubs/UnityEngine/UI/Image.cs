// Stand-in for Unity's UnityEngine.UI.Image: its sprite and fill amount, kept (nothing is drawn).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;
        [SerializeField] private bool _preserveAspect;

        protected Image() { }

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        /// <summary>Kept within 0..1.</summary>
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        public bool preserveAspect { get => _preserveAspect; set => _preserveAspect = value; }
    }
}
