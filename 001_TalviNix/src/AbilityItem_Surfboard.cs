/*
 * Drives the surfboard ability on the item side and, for the local player, the movement while
 * surfing. PlayAction sends startSurfReq and Stop sends stopSurfReq to
 * AbilityItemEffect_Surfboard. Its startSurf and stopSurf events toggle _isPlaying, the activation
 * and deactivation effects and the Ability animation flag. On the local player, startSurf starts
 * SurfRoutine, which takes one movement-disabling lock and then sets the controller's velocity
 * every physics step. stopSurf refreshes the controller's config, releases the lock if held and
 * stops the routine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
	public class AbilityItem_Surfboard : AbilityItem
	{
		private AvatarBehaviour _evadeBehaviour;

		private HeroController _controller;

		private AbilityItemParams_Surfboard _config;

		private SurferHeroGeometry _surfGeo;
		HeroModifierStack _heroStack;
		/// <summary>
		/// Records whether SurfRoutine has raised MovementDisablingFlags, so stopSurf lowers it
		/// once and only if it was raised.
		/// </summary>
		private bool _surfLockHeld;
		override public void Setup(Avatar avatar)
		{
			base.Setup(avatar);
			(_avatar as HeroAvatar).AbilityItem = this;
			_heroStack = avatar.AvatarState.ModifierStack as HeroModifierStack;
			_config = (AbilityItemParams_Surfboard)_parameters;
			_surfGeo = avatar.Geometry as SurferHeroGeometry;
			_evadeBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_SurfboardEvade));

			// Only the local player gets a controller; remote copies only show effects and
			// animation.
			if (avatar.IsLocalPlayer)
			{
				_controller = HeroController.Get(_avatar.PlayerCharacter);
			}

			HeroBehaviour_ActivableRageGadget activableBehaviour = (HeroBehaviour_ActivableRageGadget)_avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));

			if(abilityActivationFx != null)
			{
				abilityActivationFx.SetActive(false);
			}

			if(abilityDeactivationFx != null)
			{
				abilityDeactivationFx.SetActive(false);
			}

			ColorableColor = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			CanBeUsed = false;
		}

		override public void PlayAction(int actionId)
		{
			if (CanBeUsed && !_isPlaying)
			{
				_commandIdEventData.commandId = (int)AbilityItemEffect_Surfboard.ItemEvents.startSurfReq;
				_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
				CanBeUsed = false;
			}
		}

		override public void Stop()
		{
			base.Stop();
			_commandIdEventData.commandId = (int)AbilityItemEffect_Surfboard.ItemEvents.stopSurfReq;
			_avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);

		}

		override public void ItemEffectEventHandler(int effectEvent, IEventData data)
		{
			base.ItemEffectEventHandler(effectEvent, data);
			if (effectEvent == (int)AbilityItemEffect_Surfboard.ItemEvents.startSurf && !_isPlaying)
			{
				_isPlaying = true;
				if (abilityActivationFx != null)
					abilityActivationFx.SetActive(true);

				if (abilityDeactivationFx != null)
					abilityDeactivationFx.SetActive(false);

				// _controller exists only on the local player, so remote avatars never run
				// SurfRoutine.
				if (_controller)
				{
					StartCoroutine(SurfRoutine());
				}
				_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_True);
			}
			else if(effectEvent == (int)AbilityItemEffect_Surfboard.ItemEvents.stopSurf && _isPlaying)
			{
				_isPlaying = false;

				if (abilityActivationFx != null)
					abilityActivationFx.SetActive(false);

				if (abilityDeactivationFx != null)
					abilityDeactivationFx.SetActive(true);

				if (_controller)
				{
					_controller.RefreshConfigValues();
					if (_surfLockHeld)
						_controller.MovementDisablingFlags--;
					_surfLockHeld = false;
				}
				StopAllCoroutines();

				_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);
			}
		}

		IEnumerator SurfRoutine()
		{
			// Waits until nothing else disables movement, then takes the lock; if stopSurf comes
			// first, StopAllCoroutines ends the wait and _surfLockHeld stays false.
			yield return new WaitUntil(() => _controller.MovementDisablingFlags == 0);
			_controller.MovementDisablingFlags++;
			_surfLockHeld = true;

			// Starting velocity keeps the controller's current direction, flattened, at maxSpeed.
			Vector3 speed = (_controller.Direction.WithY(0f) * _config.maxSpeed);
			Vector3 lastDeliberateMove = _avatar.Geometry.transform.forward;
			Vector3 evadeDirection;
			while (_isPlaying)
			{
				// Evade input steers directly: its x and y become world x and z, normalized. Speed
				// moves toward that direction at maxDodgeSpeed by at most maxDodgeAcceleration
				// times the fixed step; with 50 and 0.02 s, that is 1 unit per step.
				if (_controller.Evade != Vector2.zero)
				{
					evadeDirection.x = _controller.Evade.x;
					evadeDirection.y = 0f;
					evadeDirection.z = _controller.Evade.y;
					evadeDirection.Normalize();
					lastDeliberateMove = evadeDirection;
					speed = Vector3.MoveTowards(speed, lastDeliberateMove * _config.maxDodgeSpeed, _config.maxDodgeAcceleration * Time.fixedDeltaTime);
				}
				else
				{
					Vector3 forward = GameCamera.instance.transform.forward.WithY(0f).normalized;
					Vector3 right = GameCamera.instance.transform.right.WithY(0f).normalized;
					// Stick input becomes a flat camera-relative direction; it is negated here and
					// again where it is used, so the target follows the stick.
					evadeDirection = -(forward * _controller.ForwardSpeed + right * _controller.Strafe).normalized;
					// A normalized vector has squared length 1 and a zero vector stays zero, so
					// this holds only with no stick input; speed then eases toward minSpeed along
					// the last deliberate direction.
					if(evadeDirection.sqrMagnitude < .3f)
					{
						speed = Vector3.MoveTowards(speed, lastDeliberateMove * _config.minSpeed, _config.maxAcceleration * Time.fixedDeltaTime);
					}
					else
					{
						// Takes the current velocity's direction before steering, for use once the
						// stick is released.
						lastDeliberateMove = speed.normalized;
						speed = Vector3.MoveTowards(speed, -evadeDirection * _config.maxSpeed, _config.maxAcceleration * Time.fixedDeltaTime);
					}
				}
				// Zeroes the velocity for this step only; the loop keeps running.
				if (((HeroGeometry)_avatar.Geometry).IsMegaDamaged)
				{
					speed = Vector3.zero;
				}
				// Velocity is applied only while the attack phase is below 2. The multiplier is at
				// least 1, so 0.8 gives 1 and 1.5 gives 1.5: modifiers can raise surf speed but
				// never lower it.
				if (_surfGeo.AttackStateBehavior.GetAttackPhase() < 2)
				{
					_controller.MoveVelocity(speed * Mathf.Max(1f, _heroStack.GetResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier)));
				}


				// One pass per physics step, matching the fixedDeltaTime used above.
				yield return new WaitForFixedUpdate();
			}
			yield return null;
		}
	}
}
