/*
 * Shows how many customization elements of each of six gods the player has unlocked. Setup colors
 * each slot's name and level text with its god's color, and every highlight recomputes all six
 * levels through SetGodLevel.
 */
using TalviNix.Progression;
using TalviNix.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class InventoryGodsPage : UIMenuTabPage
	{
		/// <summary>
		/// Setting ColorableColor colors both the TMP name and the level text; getting it reads the
		/// TMP name color.
		/// </summary>
		[Serializable]
		public struct GodSlot : IColorable
		{
			public Color ColorableColor
			{
				get
				{
					return godNameTPro.color;
				}
				set
				{
					godNameTPro.color = value;
					level.color = value;
				}
			}

			public Text godName;
			public TMPro.TextMeshProUGUI godNameTPro;
			public Text level;
			public Image godImage;
			public Image fillImage;
		}
		[Header("God bars")]
		public GodSlot helBar;
		public GodSlot lokiBar;
		public GodSlot thorBar;
		public GodSlot freyjaBar;
		public GodSlot idunBar;
		public GodSlot odinBar;

		[Header("Extra Parameters")]
		public string maxLevelLocaleString = "menu_favor_max";

		public override void Setup(int tabIdx)
		{
			base.Setup(tabIdx);

			helBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Hel);
			lokiBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Loki);
			thorBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Thor);
			freyjaBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Freyja);
			idunBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Idun);
			odinBar.ColorableColor = GodColorHelper.GetGodColor(ItemProvider.Odin);
		}

		public override void SetHighlight(bool hlState)
		{
			base.SetHighlight(hlState);
			if (hlState)
			{
				SetupLevels();
			}
		}

		void SetupLevels()
		{
			SetGodLevel(freyjaBar, ItemProvider.Freyja);
			SetGodLevel(helBar, ItemProvider.Hel);
			SetGodLevel(thorBar, ItemProvider.Thor);
			SetGodLevel(idunBar, ItemProvider.Idun);
			SetGodLevel(odinBar, ItemProvider.Odin);
			SetGodLevel(lokiBar, ItemProvider.Loki);
		}

		/// <summary>
		/// GodSlot is passed by value, but its fields are references, so changes still reach the UI
		/// objects. The predicate counts this god's elements that have a blueprint not requiring
		/// max level into totalElements as a side effect, and returns true for the unlocked ones.
		/// totalElements is therefore meaningful only after the count call returns.
		/// </summary>
		void SetGodLevel(GodSlot slot, ItemProvider provider)
		{
			int level = 0;
			int totalElements = 0;
			level = ProgressionManager.GetCustomizationElementsCount((ProgressionManager.CustomizationElementData elementData) => {
				if (elementData.blueprintInfo == null)
					return false;

				if ((provider == elementData.element.itemProvider) && !elementData.blueprintInfo.requiresMaxLevel)
				{
					totalElements++;
					if (elementData.unlocked)
						return true;
				}
				return false;
			});

			string levelStr = level.ToString();

			// Reaching the total, including a god with zero elements (0 >= 0), shows the max-level
			// text, a full bar and an undesaturated image. Otherwise 2 of 8 unlocked fills 0.25
			// and desaturates the image.
			if (level >= totalElements)
			{
				levelStr = LocalizationManager.Instance.TryGetLocalizedText(maxLevelLocaleString);
				slot.fillImage.fillAmount = 1;
				slot.godImage.material = null;
				slot.godImage.color = Color.white;
			}
			else
			{
				slot.fillImage.fillAmount = (float)level / totalElements;
				slot.godImage.material = VideoManager.Instance.uiDesaturageMaterial;
				slot.godImage.color = VideoManager.Instance.uiDesaturateColor;
			}
			slot.level.color = slot.godNameTPro.color;
			slot.level.text = levelStr;
		}
	}
}
