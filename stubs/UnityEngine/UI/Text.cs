// Stand-in for Unity's UnityEngine.UI.Text: its string, font and size, kept (nothing is drawn).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private Font _font;
        [SerializeField] private int _fontSize = 14;

        protected Text() { }

        /// <summary>Never null: null is kept as "".</summary>
        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public Font font { get => _font; set => _font = value; }
        public int fontSize { get => _fontSize; }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
            => new TextGenerationSettings { font = _font, fontSize = _fontSize, generationExtents = extents };
    }
}
