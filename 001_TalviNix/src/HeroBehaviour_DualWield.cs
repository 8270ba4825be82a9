/*
 * An ability behaviour that shows the hero's sword and sets the Ability animation flag while it
 * plays. Play turns both on. Stop turns both off and ends all coroutines, and the sword starts
 * hidden at setup. Any event may interrupt this behaviour, but only end of game, death and respawn
 * stop it, so the sword stays visible until Stop is called.
 */
using TalviNix.Utils;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HeroBehaviour_DualWield : AvatarBehaviour
    {
        protected HeroController _controller;

        private HeroSwordGeometry _sword;

        private HeroParameters _parameters;

        public override void Setup(Avatar owner)
        {
            base.Setup(owner);

            if (owner.IsLocalPlayer)
            {
                // Only the local player has a controller; for remote avatars _controller stays
                // null.
                _controller = HeroController.Get(owner.PlayerCharacter);
            }

            // The sword is optional; when no HeroSwordGeometry child exists, every show and hide
            // step below is skipped.
            _sword = _avatar.Geometry.GetComponentInChildren<HeroSwordGeometry>();

            if (_sword != null) _sword.gameObject.SetActive(false);
        }

        public override void Configure(PlayerParameters parameters)
        {
            base.Configure(parameters);
            _parameters = parameters as HeroParameters;
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            // Any event may interrupt this behaviour; Override decides whether the interruption
            // actually stops it.
            return true;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);

            switch ((HeroAvatar.AvatarEvent)eventId)
            {
                case HeroAvatar.AvatarEvent.EndGame:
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

            if (_sword != null) _sword.gameObject.SetActive(true);
        }

        public override void Stop()
        {
            base.Stop();

            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);

            if (_sword != null) _sword.gameObject.SetActive(false);

            StopAllCoroutines();
        }

        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            // The routine only waits one frame, so the ability's visible state depends on Play and
            // Stop, not on this coroutine.
            yield return null;
        }
    }
}
