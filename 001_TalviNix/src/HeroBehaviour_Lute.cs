/*
 * Replaces the hero's spear and shield with a lute while the ability plays. Setup finds the lute
 * geometry and hides it. Play shows the lute, hides both weapon slots, blocks unholstering and
 * raises the Ability animation, and Stop restores all of it. Secondary attacks cannot interrupt
 * it, while death or respawn stop it.
 */
using System.Collections;
using TalviNix;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class HeroBehaviour_Lute : AvatarBehaviour
	{
		protected HeroController _controller;

		private LuteGeometry _lg;
		private GameObject _spear;

		private GameObject _shield;

		private HeroParameters _parameters;

		public override void Setup(Avatar owner)
		{
			base.Setup(owner);

			_lg = owner.Geometry.GetComponentInChildren<LuteGeometry>();
			// The lute geometry must exist among the children, since it is used here and in Play
			// and Stop without null checks.
			_lg.gameObject.SetActive(false);

			_spear = ((HeroGeometry) _avatar.Geometry).rightWeaponSlot.gameObject;
			_shield = ((HeroGeometry) _avatar.Geometry).leftWeaponSlot.gameObject;

			if (owner.IsLocalPlayer)
			{
				// The controller is fetched only for the local player, so it stays null on remote
				// copies.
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
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
				case HeroAvatar.AvatarEvent.SecondaryAttack:
					return false;
				default:
					return true;
			}
		}

		public override void Override(int eventId)
		{
			base.Override(eventId);
			switch ((HeroAvatar.AvatarEvent) eventId)
			{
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

			((HeroGeometry) _avatar.Geometry).CanUnholsterWeapons = false;

			_lg.gameObject.SetActive(true);
			_spear.gameObject.SetActive(false);
			_shield.gameObject.SetActive(false);
		}

		public override void Stop()
		{
			base.Stop();

			_avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);

			// Stops the coroutine started in Play along with any other coroutine on this
			// component.
			StopAllCoroutines();

			_spear.gameObject.SetActive(true);
			_shield.gameObject.SetActive(true);
			((HeroGeometry) _avatar.Geometry).CanUnholsterWeapons = true;
			_lg.gameObject.SetActive(false);
		}

		protected override IEnumerator _BehaviourRoutine(IEventData data)
		{
			yield return null;
		}
	}
}
