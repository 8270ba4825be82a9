using System.Collections.Generic;
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix.Inventory
{
	/// <summary>
	/// Previews a cosmetic, or the result of a cosmetic blueprint, on its owning character.
	/// </summary>
	public class CosmeticPreview : ItemPreview
	{
		private CharacterDisplay _charDisplay;
		private CosmeticItemInfo _cosmeticInfo;

		[Header("Debug")]
		public bool useDebugDisplay;
		public int element;
		public PlayerFaction faction;
		public int avatarID;

		private void Awake()
		{
			_charDisplay = GetComponent<CharacterDisplay>();
		}

		public override void SetItem(ItemInfo info)
		{
			base.SetItem(info);
			_cosmeticInfo = info as CosmeticItemInfo;

			// Blueprints related to cosmetics
			if(_cosmeticInfo == null)
			{
				var cosmeticBlueprint = info as CosmeticItemBlueprintInfo;
				if(cosmeticBlueprint != null)
				{
					_cosmeticInfo = cosmeticBlueprint.result as CosmeticItemInfo;
				}
			}
		}

		public override void Activate()
		{
			base.Activate();
			if (_cosmeticInfo != null && _charDisplay != null)
			{
				List<int> cusElements = new List<int>();
				bool applyMaterials = true;
				bool useAlterPreview = false;

				cusElements.Add(_cosmeticInfo.elementId);
				var customData = ProgressionManager.GetCustomizationElementData(_cosmeticInfo.elementId);
				if(customData != null)
				{
					// When editing a material color scheme, dont destroy by hand the material
					if(customData.element.customizer != null && customData.element.customizer.AffectsBaseMaterials)
					{
						applyMaterials = false;
					}
					
					// When editing scripted objects in the game, dont destroy by hand as the rebuild sucks
					if(customData.element.customizer != null && customData.element.customizer.AffectsInstatiatedObject)
					{
						applyMaterials = false;
					}

					useAlterPreview = customData.category.alternatePreview;
				}
				
				// The character is only set when customization data was found.
				if(customData != null)
					_charDisplay.SetCharacter(customData.profile.Faction, customData.profile.AvatarType,
												applyMaterials, useAlterPreview);
				_charDisplay.SetCustomization(cusElements);
				_charDisplay.Greet();
			}
		}
	}
}
