/*
 * Drives the tiger ability on the item side: PlayAction sends spawnTiger and Stop sends killTiger
 * to AbilityItemEffect_Tiger, while its rTigerActive and rTigerInactive events set _isPlaying.
 * Setup registers this item on the HeroAvatar, tints it with the player's color and starts it
 * unusable with the aura hidden.
 */
using UnityEngine;

namespace TalviNix
{
	public class AbilityItem_Tiger : AbilityItem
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
			if (CanBeUsed)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Tiger.ItemEvents.spawnTiger;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

				// Set right away, without waiting for rTigerActive; only an rTigerInactive event
				// clears it again.
				_isPlaying = true;

				if (abilityActivationFx != null)
					abilityActivationFx.SetActive(true);
			}
		}

		override public void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);

			if (effectEvent == (int)AbilityItemEffect_Tiger.ItemEvents.rTigerActive)
			{
				this._isPlaying = true;
			}
			else if(effectEvent == (int)AbilityItemEffect_Tiger.ItemEvents.rTigerInactive)
			{
				this._isPlaying = false;
			}

		}

		override public void Stop()
		{
			base.Stop();
			_commandIdEventData.commandId = (int)AbilityItemEffect_Tiger.ItemEvents.killTiger;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
		}
	}
}
