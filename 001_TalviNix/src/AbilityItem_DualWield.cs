/*
 * Client side of the dual-wield ability: PlayAction sends a swordReq command to the effect and
 * Stop sends swordEndReq. The effect's swordActivate and swordDeactivate events start or stop the
 * sword behaviour and swap the activation and deactivation effects. _isPlaying follows those
 * events, not the requests, so the item changes state only after the effect answers.
 */
using UnityEngine;

namespace TalviNix
{
	public class AbilityItem_DualWield: AbilityItem
	{
		AvatarBehaviour						swordBehaviour;

		public override void Setup(Avatar avatar)
		{
			base.Setup(avatar);

			(_avatar as HeroAvatar).AbilityItem = this;

			swordBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_DualWield));

			// Color
			ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			// Color and this flag are set after base.Setup, so the avatar exists and the
			// instantiated effects receive the color. Starting the flag at false also hides the
			// aura.
			CanBeUsed = false;

			abilityAuraFx.SetActive(false);
			abilityDeactivationFx.SetActive(false);
			abilityActivationFx.SetActive(false);
		}

		public override void PlayAction(int actionId)
		{
			if (CanBeUsed && !_isPlaying)
			{
				// Cleared at once so that repeated presses send no further request; readiness
				// comes back through the cooldown resource handler.
				CanBeUsed = false;

				_commandIdEventData.commandId = (int)AbilityItemEffect_DualWield.ItemEvents.swordReq;
				_avatar.TriggerItemEvent( (int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
		}

		public override void Stop()
		{
			base.Stop();

			if (!_isPlaying)
			{
				return;
			}

			_commandIdEventData.commandId = (int)AbilityItemEffect_DualWield.ItemEvents.swordEndReq;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
		}

		public override void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);

			// The _isPlaying checks make repeated events harmless; for example, a resync that
			// sends swordActivate again changes nothing.
			if (effectEvent == (int)AbilityItemEffect_DualWield.ItemEvents.swordActivate && !_isPlaying)
			{
				if(swordBehaviour)
				{
					swordBehaviour.Play(null);
				}
				if (abilityActivationFx != null) abilityActivationFx.SetActive(true);
				if (abilityDeactivationFx != null) abilityDeactivationFx.SetActive(false);

				_isPlaying = true;
			}
			else if (effectEvent == (int)AbilityItemEffect_DualWield.ItemEvents.swordDeactivate && _isPlaying)
			{
				if (swordBehaviour)
				{
					swordBehaviour.Stop();
				}
				if (abilityDeactivationFx != null) abilityDeactivationFx.SetActive(true);
				if (abilityActivationFx != null) abilityActivationFx.SetActive(false);

				_isPlaying = false;
			}
		}
	}
}
