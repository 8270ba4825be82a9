/*
 * Runs an underground evade: the hero burrows, is held in place briefly, then moves slowly beneath
 * the ground until the dash time ends or the evade is toggled off. Play marks the behaviour active
 * and turns on surfer collision. _BehaviourRoutine plays the enter and trail effects and roots the
 * local hero for groundingTime. It then unroots the hero, raises damage priority, allows attacks
 * and slows movement for dashTime before calling Stop. Stop undoes each of those changes and plays
 * the enter effect again at the exit point, and movement changes apply only to the local player.
 */
using System.Collections;
using TalviNix;
using UnityEngine;
using UnityEngine.SceneManagement;
using TalviNix.Utils;
using UdpKit;

namespace TalviNix
{
	public class HeroBehaviour_EvadeUnderground : HeroBehaviour_Evade
	{
		/// <summary>
		/// Backing field for Rooted; tracks whether this behaviour currently holds one count in the
		/// controller's MovementDisablingFlags.
		/// </summary>
		private bool _rooted;

		public GameFxAssetReference enter;
		public GameFxAssetReference move;
		protected int groundSnakeFxId;

		private HeroModifier_Shield _fakeShield;
		private Coroutine _resetRoutine;

		public bool CanCancelEvade { get; set; }

		
		///<summary>stops all hero movement</summary>
		public bool Rooted 
		{	
			get
			{
				return _rooted;
			}
			set
			{
				// The equality guard keeps the counter balanced: setting true twice adds only one
				// count, so a single false releases it.
				if (_rooted == value)
					return;
				_rooted = value;
				_controller.MovementDisablingFlags += value ? 1 : -1;
			}
		}

		public float groundingTime = 0.3f;
		public float retriggerCooldown = 0.5f;
		public float undergroundMovementSpeedMultiplier = 0.6f;
		private bool _slowed;

		/// <summary>
		/// Scales strafe, reverse and move speed by undergroundMovementSpeedMultiplier and divides
		/// them back when cleared; e.g. MoveSpeed 10 becomes 6 at 0.6 and returns to 10. The guard
		/// pairs each multiply with exactly one divide.
		/// </summary>
		public bool Slowed
		{
			get
			{
				return _slowed;

			}

			set
			{
				if (_slowed == value)
					return;
				_slowed = value;
				if (value)
				{
					_controller.StrafeSpeed *= undergroundMovementSpeedMultiplier;
					_controller.ReverseSpeed *= undergroundMovementSpeedMultiplier;
					_controller.MoveSpeed *= undergroundMovementSpeedMultiplier;
				}
				else
				{
					_controller.StrafeSpeed /= undergroundMovementSpeedMultiplier;
					_controller.ReverseSpeed /= undergroundMovementSpeedMultiplier;
					_controller.MoveSpeed /= undergroundMovementSpeedMultiplier;
				}
			}
		}

		private bool _surfCollision;

		public bool SurfCollision
		{

			get
			{
				return _surfCollision;
			}
			set
			{
				// Surfer collision commands are sent only from the local player's copy; remote
				// copies leave the field unchanged.
				if (!_avatar.IsLocalPlayer)
					return;
				if (_surfCollision == value)
					return;

				_surfCollision = value;

				if (_surfCollision)
				{
					_avatar.AvatarState.PlayerCollision.Execute((int)PlayerCollisionSurfer.Command.surfActivate);
				}
				else
				{
					_avatar.AvatarState.PlayerCollision.Execute((int)PlayerCollisionSurfer.Command.surfDeactivate);
				}
			}
		}

		/// <summary>
		/// Evade is always refused, and attacks are accepted only after the routine sets
		/// CanAttackWhileEvading; every other event may override.
		/// </summary>
		public override bool CanBeOverridenBy(int eventId)
		{
			switch ((HeroAvatar.AvatarEvent)eventId)
			{
				case HeroAvatar.AvatarEvent.Evade:
					return false;
				case HeroAvatar.AvatarEvent.PrimaryAttack:
				case HeroAvatar.AvatarEvent.SecondaryAttack:
					{
						if (CanAttackWhileEvading)
							return true;
						break;
					}
				default:
					return true;

			}
			return false;
		}

		public override void Override(int eventId)
		{
			base.Override(eventId);
			// Events that relocate, kill or hurl the hero end the evade; the remaining listed
			// cases leave it running.
			switch ((HeroAvatar.AvatarEvent)eventId)
			{
				case HeroAvatar.AvatarEvent.Evade:
				case HeroAvatar.AvatarEvent.Death:
				case HeroAvatar.AvatarEvent.Respawn:
				case HeroAvatar.AvatarEvent.MegaDamage:
				case HeroAvatar.AvatarEvent.Translate:
				case HeroAvatar.AvatarEvent.Teleport:
				case HeroAvatar.AvatarEvent.SuperMegaDamage:
					Stop();
					break;
				case HeroAvatar.AvatarEvent.Invulnerability:
					break;
				case HeroAvatar.AvatarEvent.DamageTaken:
					break;
				case HeroAvatar.AvatarEvent.HealthRestored:
					break;
				case HeroAvatar.AvatarEvent.EndGame:
					break;
			}
		}

		public override void Configure(PlayerParameters parameters)
		{
			base.Configure(parameters);
		}

		public override void Play(IEventData data)
		{
			// waitForEvadeReset is set on every press, including the press that cancels a running
			// evade.
			if (_avatar.IsLocalPlayer)
				_controller.waitForEvadeReset = true;
			// A second Play while active acts as a toggle and ends the evade instead of restarting
			// it.
			if (IsPlaying)
			{
				Stop();
				return;
			}
			IsPlaying = true;

			bool isMaster = _avatar.AvatarState.isMaster;

			SurfCollision = true;

			base.Play(data);
		}

		public override void Stop()
		{
			// Returning when idle keeps Stop from undoing rooting, slowing or damage priority that
			// were never applied.
			if (!IsPlaying)
				return;

			if (_avatar.IsLocalPlayer)
			{
				_controller.waitForEvadeReset = true;
				
				Rooted = false;
			}

			// The Evade animation event with a zero value ends the burrow animation, mirroring the
			// Vector2.one sent when it starts.
			_evadeEventData.value = Vector2.zero;
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Evade, _evadeEventData);

			if (_avatar.IsLocalPlayer || _avatar.AvatarState.isMaster)
			{
				_avatar.AvatarState.ResetDamageReceiverPriority();
			}

			if (_behaviourRoutine != null)
				StopCoroutine(_behaviourRoutine);

			int itemRef;
			// Plays the enter effect at the exit point and stops the trail effect whose id the
			// routine stored.
			GameManagers.Fx.Play(FxTarget.Local, enter, new GameFxManager.PlayFxData(_avatar.AvatarState.Id, new Vector3[] { transform.position }, new Vector2[] { Vector2.one }), out itemRef);
			GameManagers.Fx.Stop(FxTarget.Local, groundSnakeFxId);

			if (_avatar.IsLocalPlayer)
			{
				Slowed = false;
			}

			IsPlaying = false;

			CanAttackWhileEvading = false;
			SurfCollision = false;
		}


		protected IEnumerator _EvadeSwitchCooldownRoutine()
		{
			yield return new WaitForSeconds(retriggerCooldown);
			_controller.waitForEvadeReset = false;

		}

		protected override IEnumerator _BehaviourRoutine(IEventData data)
		{
			

			CanAttackWhileEvading = false;

			_evadeEventData.value = Vector2.one;
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Evade, _evadeEventData);

			int itemRef;
			GameManagers.Fx.Play(FxTarget.Local, enter, new GameFxManager.PlayFxData(_avatar.AvatarState.player.Id, new Vector3[] { transform.position }, new Vector2[] { Vector2.one }), out itemRef);
			// The trail effect is attached to this transform so it follows the hero; its id is
			// kept so Stop can end it.
			GameManagers.Fx.Play(FxTarget.Local, move, new GameFxManager.PlayFxData(_avatar.AvatarState.player.Id, new Vector3[] { transform.position }), out groundSnakeFxId,transform);

			if (_avatar.IsLocalPlayer)
			{
				Rooted = true;
			}

			



			// The hero stays rooted during this grounding delay before it may move underground.
			yield return new WaitForSeconds(groundingTime);

			if (_avatar.IsLocalPlayer)
			{
				Rooted = false;
			}

			// Damage priority is raised only while underground and is reset in Stop.
			if (_avatar.IsLocalPlayer)
				_avatar.AvatarState.SetDamageReceiverPriority(DamagePriority.High);

			CanAttackWhileEvading = true;

			CanCancelEvade = true;



			if (_avatar.IsLocalPlayer)
			{
				Slowed = true;
			}


			// After dashTime underground the evade ends by itself.
			yield return new WaitForSeconds(_parameters.dashTime);
			Stop();


		}

	}
}
