// Stand-in for Unity's UnityEngine.UI.RawImage: its UV rect, kept (nothing is drawn).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Rect _uvRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { }

        public Rect uvRect { get => _uvRect; set => _uvRect = value; }
    }
}
