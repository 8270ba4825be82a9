/*
 * Shows the big bag and hides both weapon slots while the ability plays, and Stop reverses every
 * change. Any event may override it, and a special attack, death or respawn ends it. Setup finds
 * the bag geometry and, for the local player only, the controller.
 */
using System.Collections;
using TalviNix;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{

	public class HeroBehaviour_SmokeTraps : AvatarBehaviour
	{

		protected HeroController _controller;


		private BigBagGeometry bbg;

		private HeroParameters _parameters;

		public override void Setup(Avatar owner)
		{
			base.Setup(owner);

			// The bag geometry must be a child of the hero geometry, as Play and Stop use it
			// without a null check.
			bbg = owner.Geometry.GetComponentInChildren<BigBagGeometry>();

			if (owner.IsLocalPlayer)
			{
				_controller = HeroController.Get(owner.PlayerCharacter);
			}
		}
		

		public override void Configure(PlayerParameters parameters)
		{
			base.Configure(parameters);
			_parameters = parameters as HeroParameters;
		}

		public override bool CanBeOverridenBy(int eventId)
		{
			return true;
		}

		public override void Override(int eventId)
		{
			base.Override(eventId);
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
				case HeroAvatar.AvatarEvent.SpecialAttack:
				case HeroAvatar.AvatarEvent.Death:
				case HeroAvatar.AvatarEvent.Respawn:
					Stop();
					break;

			}
		}

		public override void Play(IEventData data)
		{
			base.Play(data);
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_True);
			
			StartCoroutine(_BehaviourRoutine(data));

			bbg.BigBagEnabled = true;
			((HeroGeometry) _avatar.Geometry).leftWeaponSlot.gameObject.SetActive(false);
			((HeroGeometry) _avatar.Geometry).rightWeaponSlot.gameObject.SetActive(false);
			((HeroGeometry) _avatar.Geometry).CanUnholsterWeapons = false;
		}

		public override void Stop()
		{
			
			// The Ability animation flag is cleared and coroutines are stopped before base.Stop
			// runs.
			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);
			StopAllCoroutines();
			base.Stop();

			bbg.BigBagEnabled = false;
			((HeroGeometry) _avatar.Geometry).leftWeaponSlot.gameObject.SetActive(true);
			((HeroGeometry) _avatar.Geometry).rightWeaponSlot.gameObject.SetActive(true);
			((HeroGeometry) _avatar.Geometry).CanUnholsterWeapons = true;
		}

		/// <summary>
		/// Only yields once; the bag state is held by Play and Stop.
		/// </summary>
		protected override IEnumerator _BehaviourRoutine(IEventData data)
		{
			
			yield return null;
		}
	}
}
