// Stand-in for TextMeshPro's TMPro.TMP_Text: the base of TMP text components; its string, font, sprite asset and rich-text flag are kept (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private TMP_FontAsset _font;
        [SerializeField] private TMP_SpriteAsset _spriteAsset;
        [SerializeField] private bool _richText = true;

        protected TMP_Text() { }

        /// <summary>Never null: null is kept as "".</summary>
        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        /// <summary>Same as setting text.</summary>
        public void SetText(string text) => this.text = text;

        public TMP_FontAsset font { get => _font; set => _font = value; }

        /// <summary>The sprite sheet that &lt;sprite=N&gt; tags in the text draw from.</summary>
        public TMP_SpriteAsset spriteAsset { get => _spriteAsset; set => _spriteAsset = value; }

        public bool richText { get => _richText; set => _richText = value; }
    }
}
