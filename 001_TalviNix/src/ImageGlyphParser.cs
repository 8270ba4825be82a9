/*
 * Shows the sprite for glyphId from the current glyph table in glyphImage. Parse reruns on Start,
 * when the manager reports an updated table, and when SetInputType is called. autoInputType picks
 * the manager's active table; otherwise the table comes from _inputTypeOverride. A missing glyph
 * disables the image and, if hideImageIfNoGlyph is set, deactivates its object, while a found
 * glyph reactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class ImageGlyphParser: GlyphParser
	{
		[Header("References")]
		public Image glyphImage;
		public Graphic colorCopyGraphic;

		[Header("Properties")]
		public bool hideImageIfNoGlyph = true;
		public string glyphId;

		protected Rewired.ControllerType _inputTypeOverride;

		void Awake()
		{
			if (GlyphTableManager.Instance == null)
			{
				return;
			}

			// Without a manager at Awake, no update subscription is made, and Start's Parse then
			// returns early.
			GlyphTableManager.Instance.OnGlyphTableUpdated += Instance_OnGlyphTableUpdated;
		}

		void Instance_OnGlyphTableUpdated(GlyphTable obj)
		{
			Parse();
		}

		void Start()
		{
			Parse();
		}

		void OnDestroy()
		{
			if (GlyphTableManager.Instance)
			{
				GlyphTableManager.Instance.OnGlyphTableUpdated -= Instance_OnGlyphTableUpdated;
			}
		}

		public override void SetInputType(Rewired.ControllerType type)
		{
			_inputTypeOverride = type;

			Parse();
		}

		public void Parse()
		{
			if (GlyphTableManager.Instance == null)
			{
				return;
			}

			var table = autoInputType ? GlyphTableManager.Instance.Table : GlyphTableManager.Instance.GetTable(_inputTypeOverride);
			if (table == null)
			{
				return;
			}

			var glyph = table.GetGlyph(glyphId);

			if (glyph == null)
			{
				glyphImage.sprite = null;
				glyphImage.enabled = false;

				if (hideImageIfNoGlyph)
				{
					glyphImage.gameObject.SetActive(false);
				}
			}
			else
			{
				glyphImage.gameObject.SetActive(true);
				glyphImage.sprite = glyph.sprite;
				glyphImage.enabled = true;
				if (colorCopyGraphic != null)
				{
					// Copies the colour only when a glyph is found, so a hidden image keeps its
					// old tint.
					glyphImage.color = colorCopyGraphic.color;
				}
			}
		}
	}
}
