/*
 * Swaps the target image's sprite once, on Awake, for the one matching the player's selected
 * avatar id. The faction picks which id to read from the progression data. If the image or the
 * data is missing, or no entry matches, the image keeps its assigned sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Progression;

namespace TalviNix
{
	/// <summary>
	/// Replaces a sprite depending on the avatar id
	/// </summary>
	public class AvatarSpriteReplacer : MonoBehaviour
	{
		/// <summary>
		/// The avatar sprite reference.
		/// </summary>
		[Serializable]
		public class AvatarSprite
		{
			public int avatarId;
			public Sprite sprite;
		}
				
		public PlayerFaction faction;
		public AvatarSprite[] spriteList;
		public Image targetImage;
		
		private void Awake()
		{
			if (targetImage != null && ProgressionManager.PlayerProgressionData != null)
			{
				int selectedAvatarId = -1;
				
				// Every faction other than BOSS reads the vik avatar id.
				if (faction == PlayerFaction.BOSS)
				{
					selectedAvatarId = ProgressionManager.PlayerProgressionData.selectedBossAvatarType;
				}
				else
				{
					selectedAvatarId = ProgressionManager.PlayerProgressionData.selectedVikAvatarType;
				}
				
				// Only the first entry with a matching id is used, so later duplicates are
				// ignored.
				AvatarSprite match = Array.Find(spriteList, (s) => { return s.avatarId == selectedAvatarId; });
				
				if (match != null)
				{
					targetImage.sprite = match.sprite;
				}
			}
		}
	}
}
