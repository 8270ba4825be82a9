/*
 * Item preview for avatar cards: SetItem keeps the item only when it is an AvatarCardInfo, and
 * Activate then shows that avatar on the sibling CharacterDisplay and plays its greeting.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Inventory
{
	public class CharacterPreview : ItemPreview
	{
		private CharacterDisplay _charDisplay;
		private AvatarCardInfo _charInfo;

		private void Awake()
		{
			_charDisplay = GetComponent<CharacterDisplay>();
		}

		public override void SetItem(ItemInfo info)
		{
			base.SetItem(info);
			_charInfo = info as AvatarCardInfo;
		}

		public override void Activate()
		{
			base.Activate();
			if(_charInfo != null && _charDisplay != null)
			{
				_charDisplay.SetCharacter(_charInfo.avatar.Faction, _charInfo.avatar.avatarType);
				_charDisplay.Greet();
			}
		}
	}
}
