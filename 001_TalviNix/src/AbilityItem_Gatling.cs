/*
 * Client-side half of the gatling ability. The local player's item sends activation, shoot and
 * stop requests to AbilityItemEffect_Gatling. Every copy reacts to the effect events by driving
 * the gun behaviour, sounds and vibration. For the local player, it also slows movement and
 * disables aim assist. While the ability plays, a per-frame routine turns the primary attack
 * button into shoot and stop requests.
 */
using TalviNix.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class AbilityItem_Gatling : AbilityItem
	{

		public AnimatorEventReceiver animSoundsReceiver;

		/// <summary>
		/// Set only for the local player, so checks on it separate local-only work from what every
		/// copy does.
		/// </summary>
		protected HeroController _controller;
		protected InputFeedback _inputFeedback;

		/// <summary>
		/// Becomes true once gunStartedFiring comes back, not when the request is sent.
		/// </summary>
		private bool _fireCommandActive = false;

		AbilityItemParams_Gatling _config;
		HeroBehaviour_Gatling _gunBehaviour;
		GatlingGunGeometry _gunGeometry;

		private bool _slowed;
		private bool _initialAimAssist;

		public bool Slowed
		{
			get { return _slowed; }
			set
			{
				// The guard keeps the speeds from being multiplied or divided twice.
				if(_slowed==value)
				{
					return;
				}

				_slowed = value;

				if(_slowed)
				{
					// Multiplying and later dividing restores the original speed: a MoveSpeed of 6
					// with a multiplier of 0.5 becomes 3, then 6 again.
					_controller.StrafeSpeed *= _config.movementSpeedMultiplier;
					_controller.MoveSpeed *= _config.movementSpeedMultiplier;
					_controller.ReverseSpeed *= _config.movementSpeedMultiplier;
				}
				else
				{
					_controller.StrafeSpeed /= _config.movementSpeedMultiplier;
					_controller.MoveSpeed /= _config.movementSpeedMultiplier;
					_controller.ReverseSpeed /= _config.movementSpeedMultiplier;
				}
			}
		}

		public override void Setup(Avatar avatar)
		{
			base.Setup(avatar);

			_config = (AbilityItemParams_Gatling)this._parameters;
			((HeroAvatar)_avatar).AbilityItem = this;
			_gunGeometry = ((HeroGeometry)_avatar.Geometry).GetComponentInChildren<GatlingGunGeometry>();
			if(_avatar.IsLocalPlayer)
			{
				_controller = HeroController.Get(_avatar.PlayerCharacter);
				_inputFeedback = _controller.GetComponent<InputFeedback>();
				// Saved so abilityInactive can restore aim assist after the ability turns it off.
				_initialAimAssist = _controller.useAimAssist;
			}

			_gunBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_Gatling)) as HeroBehaviour_Gatling;
			HeroBehaviour_ActivableRageGadget rages = (HeroBehaviour_ActivableRageGadget)_avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));

			this.ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			abilityAuraFx.SetActive(false);
			CanBeUsed = false;

		}

		/// <summary>
		/// Action id 2 never interrupts this item.
		/// </summary>
		public override bool CanBeInterruptedBy(int actionId)
		{
			if (actionId == 2)
				return false;
			else
				return base.CanBeInterruptedBy(actionId);
		}

		public override void PlayAction(int actionId)
		{
			if (CanBeUsed)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Gatling.ItemEvents.activationReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
		}

		public override void Stop()
		{
			// Deactivation is sent only while the ability plays.
			if (_isPlaying)
			{
				base.Stop();
				_commandIdEventData.commandId = (int)AbilityItemEffect_Gatling.ItemEvents.deactivationReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
			}
		}

		public override void OnAnimatorEvent(string name)
		{
			base.OnAnimatorEvent(name);
		}

		/// <summary>
		/// Reports SecondaryAttack damage while the ability plays, matching the type the effect
		/// gives its projectiles.
		/// </summary>
		public override bool GetActiveDamage(out DamageType dmgType)
		{
			if (_isPlaying)
			{
				dmgType = DamageType.SecondaryAttack;
				return true;
			}
			else
			{
				dmgType = DamageType.Unknown;
				return false;
			}
		}

		public override void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);
			switch ((AbilityItemEffect_Gatling.ItemEvents)effectEvent)
			{
				case AbilityItemEffect_Gatling.ItemEvents.abilityActive:
					if (!_isPlaying)
					{
						_isPlaying = true;
						_gunBehaviour.Play(null);
						// The trigger routine and the aim-assist change apply only to the local
						// player.
						if (_controller)
						{
							StartCoroutine(GunTriggerRoutine());
							_controller.useAimAssist = false;
						}
					}
					break;
				case AbilityItemEffect_Gatling.ItemEvents.gunStartedFiring:
					_fireCommandActive = true;
					_gunBehaviour.GunIsFiring = true;
					if (_controller) { Slowed = true; }
					break;
				case AbilityItemEffect_Gatling.ItemEvents.shotFired:
					// Vibration plays only where input feedback exists, which is set only for the
					// local player's controller.
					if (_inputFeedback) { _inputFeedback.PlayVibrationCurve(_config.vibrationCurve); }
					_gunBehaviour.FireTheGun();
					_gunBehaviour.GunIsFiring = true;
					animSoundsReceiver.AnimatorEvent("Fire");
					break;
				case AbilityItemEffect_Gatling.ItemEvents.gunStoppedFiring:
					_gunBehaviour.GunIsFiring = false;
					_fireCommandActive = false;
					if (_controller) { Slowed = false; }
					break;
				case AbilityItemEffect_Gatling.ItemEvents.abilityInactive:
					if (_isPlaying)
					{
						if (_controller)
						{
							Slowed = false;
							_controller.useAimAssist = _initialAimAssist;
						}
						_fireCommandActive = false;
						_isPlaying = false;
						_gunBehaviour.Stop();
						// Ends GunTriggerRoutine.
						StopAllCoroutines();
					}
					break;
			}
		}

		IEnumerator GunTriggerRoutine()
		{
			while (_isPlaying)
			{
				if (_controller.PrimaryAttack)
				{
					// Because the flag waits for the returned event, the request repeats every
					// frame until gunStartedFiring arrives.
					if (!_fireCommandActive)
					{
						_commandIdEventData.commandId = (int)AbilityItemEffect_Gatling.ItemEvents.shootReq;
						_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
						_gunBehaviour.GunIsFiring = true;
					}
				}
				else
				{
					// Releasing the button sends a single stop request, and only if firing had
					// been confirmed.
					if (_fireCommandActive)
					{
						_gunBehaviour.GunIsFiring = false;
						_commandIdEventData.commandId = (int)AbilityItemEffect_Gatling.ItemEvents.stopShootReq;
						_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
					}
				}
				yield return null;
			}
		}

	}
}
