/*
 * Swaps the hero's crossbow for a gatling gun while the ability is active and controls when
 * shooting is allowed around other behaviours. Configure looks up the gatling ability item and the
 * mega damage, evade and teleport behaviours, finds the gun geometry and parents the muzzle flash
 * to its fire point. Play with null data shows the gun and hides the crossbow; Stop reverses this
 * and stops every coroutine. When an evade, teleport or either mega damage event overrides it,
 * GunTimeout blocks PlayerCanShoot until all three looked-up behaviours have stopped playing.
 */
using System.Collections;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class HeroBehaviour_Gatling : AvatarBehaviour
	{
		public ParticleSystem muzzleFlash;

		public bool CanAttackWhileEvading
		{
			get;
			set;
		}

		private GatlingGunGeometry _gunGeometry;
		private GameObject _crossbowSlot;

		private HeroParameters _parameters;

		private AbilityItem_Gatling _abilityGatling;

		private HeroBehaviour_MegaDamage _megaDamageBehaviour;
		private HeroBehaviour_Evade _evadeBehaviour;
		private HeroBehaviour_Teleport _teleportBehaviour;
		
		public bool GunIsFiring
		{
			get
			{
				return _gunIsFiring;
			}

			set
			{
				_gunIsFiring = value;
				if (_gunGeometry != null)
					_gunGeometry.GunSpinning = value;
				// Setting the property drives both gun spin and the PrimaryAttack animation flag,
				// even when the value is unchanged.
				_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.PrimaryAttack, value? BoolEventData.c_True : BoolEventData.c_False);
			}
		}

		Coroutine _gunTimeOutRoutine;
		private bool _gunIsFiring;

		public bool PlayerCanShoot { get; protected set; }
		

		public override void Setup(Avatar owner)
		{
			base.Setup(owner);
			
			
		}

		public override void Configure(PlayerParameters parameters)
		{
			base.Configure(parameters);

			

			_abilityGatling = ((HeroAvatar) _avatar).AbilityItem as AbilityItem_Gatling;

			_megaDamageBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_MegaDamage)) as HeroBehaviour_MegaDamage;
			// GunTimeoutRoutine reads IsPlaying on all three of these, so each must be found on
			// the avatar.
			_evadeBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_Evade)) as HeroBehaviour_Evade;
			_teleportBehaviour = _avatar.GetBehaviour(typeof(HeroBehaviour_Teleport)) as HeroBehaviour_Teleport;

			// The gun geometry may be absent; every later use of _gunGeometry is null-checked.
			_gunGeometry = _avatar.Geometry.GetComponentInChildren<GatlingGunGeometry>();
			_crossbowSlot = ((HeroGeometry) _avatar.Geometry).rightWeaponSlot.gameObject;


			if (_gunGeometry != null)
			{
				_gunGeometry.gameObject.SetActive(false);
				muzzleFlash.transform.SetParent(_gunGeometry.firePoint);
				muzzleFlash.transform.Defaults(true, true, false);
			}

			_parameters = parameters as HeroParameters;

		}

		/// <summary>
		/// Attacks may override only when CanAttackWhileEvading is set; any other event may.
		/// </summary>
		public override bool CanBeOverridenBy(int eventId)
		{
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
				case HeroAvatar.AvatarEvent.PrimaryAttack:
				case HeroAvatar.AvatarEvent.SecondaryAttack:
					if (!CanAttackWhileEvading)
						return false;
					else return true;
				default:
					return true;
			}
		}

		public override void Override(int eventId)
		{
			base.Override(eventId);
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
				case HeroAvatar.AvatarEvent.Evade:
					GunTimeout();
					break;
				case HeroAvatar.AvatarEvent.Death:
				case HeroAvatar.AvatarEvent.Respawn:
					Stop();
					break;
				case HeroAvatar.AvatarEvent.Teleport:
					GunTimeout();
					break;
				case HeroAvatar.AvatarEvent.SuperMegaDamage:
					GunTimeout();

					break;
				case HeroAvatar.AvatarEvent.MegaDamage:
					GunTimeout();

					break;
			}
		}

		public override void Play(IEventData data)
		{
			base.Play(data);

			GunIsFiring = false;
			PlayerCanShoot = true;

			// Only a play with null data swaps the visuals and raises the Ability animation; with
			// data it just resets the firing state.
			if(data == null)
			{
				if (_crossbowSlot != null)
					_crossbowSlot.gameObject.SetActive(false);
				if (_gunGeometry != null)
					_gunGeometry.gameObject.SetActive(true);
				
				_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_True);
			}
			
		}

		public override void Stop()
		{
			base.Stop();

			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);

			GunIsFiring = false;
			PlayerCanShoot = false;
			if (_crossbowSlot != null)
				_crossbowSlot.gameObject.SetActive(true);
			if (_gunGeometry != null)
				_gunGeometry.gameObject.SetActive(false);

			// This also ends any pending GunTimeoutRoutine, so PlayerCanShoot stays false after
			// Stop.
			StopAllCoroutines();
		}

		public void GunTimeout()
		{
			// Restarting the routine keeps only one timeout running, so the latest interrupt
			// decides when shooting resumes.
			if (_gunTimeOutRoutine != null)
				StopCoroutine(_gunTimeOutRoutine);

			_gunTimeOutRoutine = StartCoroutine(GunTimeoutRoutine());
		}

		public void FireTheGun()
		{
			muzzleFlash.Play(true);

		}

		private IEnumerator GunTimeoutRoutine()
		{
			PlayerCanShoot = false;
			// Skips one frame before polling, so the IsPlaying checks begin on the frame after the
			// override.
			yield return null;
			yield return new WaitUntil(() => !_evadeBehaviour.IsPlaying && !_teleportBehaviour.IsPlaying && !_megaDamageBehaviour.IsPlaying);

			PlayerCanShoot = true;
		}

		/// <summary>
		/// Only yields once; the gun's state is driven by Play, Stop and the properties.
		/// </summary>
		protected override IEnumerator _BehaviourRoutine(IEventData data)
		{
			



			yield return null;
		}
	}
}
