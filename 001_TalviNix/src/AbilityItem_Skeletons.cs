/*
 * Drives the skeleton ability from the item side. PlayAction sends spawnSkeletons when the item is
 * usable and not playing, and Stop sends killSkeletons. The abilityActive and abilityInactive
 * events from AbilityItemEffect_Skeletons set _isPlaying. Setup registers this item on the
 * HeroAvatar, tints it with the player's color and starts it unusable with the aura hidden.
 */
using UnityEngine;
using TalviNix;
using TalviNix.Assets;

namespace TalviNix
{
	public class AbilityItem_Skeletons : AbilityItem
	{
		override public void Setup(Avatar avatar)
		{
			base.Setup(avatar);

			(_avatar as HeroAvatar).AbilityItem = this;

			HeroBehaviour_ActivableRageGadget activableBehaviour = (HeroBehaviour_ActivableRageGadget)_avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));

			ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			CanBeUsed = false;
			abilityAuraFx.SetActive(false);
		}

		override public void PlayAction(int actionId)
		{
			// _isPlaying is set only when the effect confirms activation, so a request turned down
			// for cooldown leaves the item free to try again.
			if (!_isPlaying && CanBeUsed)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Skeletons.ItemEvents.spawnSkeletons;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

				if (abilityActivationFx != null)
					abilityActivationFx.SetActive(true);
			}
		}
		override public void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);
			if (effectEvent == (int)AbilityItemEffect_Skeletons.ItemEvents.abilityActive)
			{
				this._isPlaying = true;
			}
			else if(effectEvent == (int)AbilityItemEffect_Skeletons.ItemEvents.abilityInactive)
			{
				this._isPlaying = false;
			}
		}

		override public void Stop()
		{
			base.Stop();
			_commandIdEventData.commandId = (int)AbilityItemEffect_Skeletons.ItemEvents.killSkeletons;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
		}
	}
}
