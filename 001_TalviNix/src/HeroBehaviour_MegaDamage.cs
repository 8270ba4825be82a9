/*
 * Plays the knockback when the hero takes mega damage. On the local player the routine locks
 * movement, rotation, avatar events and evade through controller counters. It then pushes the hero
 * along the hit direction for throwTime while turning it to face back along the hit, and waits;
 * remote copies only wait. At riseTime before the event's throwTime it ends the animation loop,
 * and riseTime later it calls Stop, which unlocks the counters and restores damage receivers if
 * they were turned off.
 */
using System.Collections;
using TalviNix;
using UnityEngine;

namespace TalviNix
{
	public class HeroBehaviour_MegaDamage : AvatarBehaviour
	{
		public float throwTime = .5f;
		public float throwSpeed = 35f;
		public AnimationCurve throwSpeedCurve;
		public AnimationCurve throwRotationCurve;
		
		public float riseTime = 0.8f;

		public class EventData : IEventData
		{
			public Vector3 direction;
			public float throwTime;
			public bool disableDamageReceivers;
		}

		private HeroController _controller;

		/// <summary>
		/// Set once the loop-end animation event has fired, so Stop does not fire it again.
		/// </summary>
		private bool _loopEnded;

		/// <summary>
		/// Set when the routine turned damage receivers off, so Stop turns them back on exactly
		/// once.
		/// </summary>
		private bool _resetDamageReceivers;
		
		public override void Setup(Avatar owner)
		{
			base.Setup(owner);
			
			if (owner.IsLocalPlayer)
			{
				_controller = HeroController.Get(owner.PlayerCharacter);
			}
		}

		/// <summary>
		/// While thrown the hero cannot evade, attack or translate; other events may override and
		/// are handled in Override.
		/// </summary>
		public override bool CanBeOverridenBy(int eventId)
		{
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
				case HeroAvatar.AvatarEvent.Evade:
				case HeroAvatar.AvatarEvent.PrimaryAttack:
				case HeroAvatar.AvatarEvent.SecondaryAttack:
				case HeroAvatar.AvatarEvent.SpecialAttack:
				case HeroAvatar.AvatarEvent.Translate:
					return false;
				default:
					return true;
			}
		}

		public override void Override(int eventId)
		{
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
				case HeroAvatar.AvatarEvent.Evade:
				case HeroAvatar.AvatarEvent.PrimaryAttack:
				case HeroAvatar.AvatarEvent.SecondaryAttack:
				case HeroAvatar.AvatarEvent.SpecialAttack:
				case HeroAvatar.AvatarEvent.Death:
				case HeroAvatar.AvatarEvent.Respawn:
				case HeroAvatar.AvatarEvent.MegaDamage:
				case HeroAvatar.AvatarEvent.Translate:
				case HeroAvatar.AvatarEvent.Teleport:
				case HeroAvatar.AvatarEvent.SuperMegaDamage:
				{
					Stop();
					break;
				}
			}
		}

		public override void Play(IEventData data)
		{
			base.Play(data);
		}

		public override void Stop()
		{
			base.Stop();
			if (!_loopEnded)
				_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.MegaDamageLoopEnd, BoolEventData.c_True);
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.MegaDamageExit, BoolEventData.c_True);

			if (_avatar.IsLocalPlayer)
			{
				_controller.MyRigidbody.velocity = Vector3.zero;
				// Each decrement matches an increment made in the routine, so the four counters
				// must stay paired.
				_controller.MovementDisablingFlags--;
				_controller.RotationDisablingFlags--;
				_controller.AvatarEventsDisablingFlags--;
				
				_controller.EvadeDisablingFlags--;

				if (_resetDamageReceivers)
				{
					_avatar.AvatarState.ToggleDamageReceivers(true);
					_resetDamageReceivers = false;
				}
			}
		}

		protected override IEnumerator _BehaviourRoutine(IEventData data)
		{
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.MegaDamage, BoolEventData.c_True);
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.MegaDamageLoopEnd, BoolEventData.c_False);
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.MegaDamageExit, BoolEventData.c_False);

			_loopEnded = false;


			var eventData = (EventData) data;

			var direction = eventData.direction;

			if (_avatar.IsLocalPlayer)
			{
				_controller.MovementDisablingFlags++;
				_controller.RotationDisablingFlags++;
				_controller.AvatarEventsDisablingFlags++;
				
				_controller.EvadeDisablingFlags++;


				var initialPosition = _controller.transform.position;
				var initialRotation = _controller.transform.rotation;


				// The hero turns to face against the push direction, flattened to the ground
				// plane; a zero horizontal direction falls back to a random one so LookRotation
				// gets a usable vector.
				var oppositeDirection = -direction.WithY(0);
				if (oppositeDirection == Vector3.zero)
				{
					oppositeDirection = Random.insideUnitSphere.WithY(0);
				}

				var targetRotation = Quaternion.LookRotation(oppositeDirection, Vector3.up);
				

				if (eventData.disableDamageReceivers)
				{
					_avatar.AvatarState.ToggleDamageReceivers(false);
					_resetDamageReceivers = true;
				}

				var now = 0f;
				// Steps in fixed updates, so the push lasts throwTime rounded up to whole steps;
				// e.g. 0.5 s at 0.02 s per step is 25 steps, with the curves sampled at 0, 0.04
				// ... 0.96.
				while (now < throwTime)
				{
					var normalizedTime = now / throwTime;
					_controller.MoveVelocity(direction * throwSpeed * throwSpeedCurve.Evaluate(normalizedTime));
					_controller.SetRotation(Quaternion.Slerp(initialRotation, targetRotation, throwRotationCurve.Evaluate(normalizedTime)));
					now += Time.fixedDeltaTime;
					yield return new WaitForFixedUpdate();

				}

				// The push already took throwTime, so this wait ends riseTime before
				// eventData.throwTime; e.g. 2 - 0.5 - 0.8 = 0.7 s. If throwTime plus riseTime
				// exceeds eventData.throwTime the wait is not positive and adds no delay.
				yield return new WaitForSeconds(eventData.throwTime - throwTime - riseTime);
			}
			else
			{
				// Remote copies skip the push and wait the whole span less riseTime, so their loop
				// ends at the same point.
				yield return new WaitForSeconds(eventData.throwTime - riseTime);
			}
			
			yield return new WaitForFixedUpdate();
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.MegaDamageLoopEnd, BoolEventData.c_True);
			
			_loopEnded = true;

			// The rise animation plays for riseTime before the behaviour stops itself.
			yield return new WaitForSeconds(riseTime);
			
			Stop();
		}
	}
}
