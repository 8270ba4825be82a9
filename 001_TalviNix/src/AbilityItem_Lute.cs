/*
 * Client-side half of the lute ability. The local player's item sends activation and deactivation
 * requests, and a "SoundBlast" animator event while playing becomes a launchAttack request. Every
 * copy toggles the lute behaviour and the activation effects on the effect's activate and
 * deactivate events. Each copy also plays the shock-wave effect locally on r_launchFx.
 */
using UnityEngine;

namespace TalviNix
{
	public class AbilityItem_Lute : AbilityItem
	{
		HeroBehaviour_Lute _luteBehaviour;
		AbilityItemParams_Lute _config;
		/// <summary>
		/// Reused buffer holding the position, forward direction and scale for the shock-wave
		/// effect.
		/// </summary>
		GameFxManager.PlayFxData _fxData;

		public Transform fxTransform;
		int _fxId;

		public override void Setup(Avatar avatar)
		{
			base.Setup(avatar);

			((HeroAvatar)_avatar).AbilityItem = this;
			HeroBehaviour_ActivableRageGadget rages = (HeroBehaviour_ActivableRageGadget)_avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));
			_luteBehaviour = (HeroBehaviour_Lute)_avatar.GetBehaviour(typeof(HeroBehaviour_Lute));
			_config = this._parameters as AbilityItemParams_Lute;

			ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			CanBeUsed = false;
			abilityAuraFx.SetActive(false);

			// Subscribed here and removed in Terminate.
			_avatar.Geometry.OnAnimatorEvent += AnimEvent;
			_fxData = new GameFxManager.PlayFxData(avatar.AvatarState.Id, new Vector3[3]);

		}

		public override void PlayAction(int actionId)
		{
			if (CanBeUsed)
			{
				if (_avatar.IsLocalPlayer)
				{
					_commandIdEventData.commandId = (int)AbilityItemEffect_Lute.ItemEvents.activationReq;
					_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
				}

				// The behaviour starts on the caller right away, before the activate event comes
				// back; that event's handler also calls Play while _isPlaying is still false.
				_luteBehaviour.Play(null);
			}
		}

		public override bool CanBeInterruptedBy(int actionId)
		{
			// Neither ability activation nor primary attack interrupts the lute.
			if (actionId == (int)HeroAvatar.AvatarEvent.AbilityActivation)
				return false;
			else if (actionId == (int)HeroAvatar.AvatarEvent.PrimaryAttack)
				return false;
			else
				return base.CanBeInterruptedBy(actionId);
		}

		public override void Stop()
		{
			base.Stop();

			if (_avatar.IsLocalPlayer)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Lute.ItemEvents.deactivationReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
		}

		public override void Terminate()
		{
			base.Terminate();
			_avatar.Geometry.OnAnimatorEvent -= AnimEvent;
		}

		private void AnimEvent(string eventName)
		{
			// Only the local player's copy sends the request, so the effect receives one launch
			// per blast.
			if (IsPlaying() && eventName.Equals("SoundBlast") && _avatar.IsLocalPlayer)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Lute.ItemEvents.launchAttack;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
		}

		public override void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);

			switch ((AbilityItemEffect_Lute.ItemEvents)effectEvent)
			{
				case AbilityItemEffect_Lute.ItemEvents.activate:
					if (!_isPlaying)
					{
						_isPlaying = true;

						_luteBehaviour.Play(null);

						if (abilityActivationFx) { abilityActivationFx.SetActive(true);	}
						if (abilityDeactivationFx) { abilityDeactivationFx.SetActive(false); }
					}
					break;
				case AbilityItemEffect_Lute.ItemEvents.deactivate:
					if (_isPlaying)
					{
						_isPlaying = false;

						_luteBehaviour.Stop();

						if (abilityActivationFx) { abilityActivationFx.SetActive(false); }
						if (abilityDeactivationFx) { abilityDeactivationFx.SetActive(true); }
					}
					break;
				case AbilityItemEffect_Lute.ItemEvents.r_launchFx:

					_fxData.data[0] = transform.position;
					_fxData.data[1] = transform.forward;
					// The scale carries the final wave radius, matching where the effect's
					// collider stops growing.
					_fxData.data[2] = Vector3.one * _config.shocKRadius;
					
					// Played only locally; each client plays it when it receives the event, and
					// the returned id is kept in _fxId.
					GameManagers.Fx.Play(FxTarget.Local, (int)_config.effect, _fxData, out _fxId, fxTransform);

					break;
			}
		}

	}
}
