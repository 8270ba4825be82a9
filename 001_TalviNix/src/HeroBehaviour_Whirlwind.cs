/*
 * Runs a whirl ability by driving animation directly instead of through a routine. Play and Stop
 * toggle the geometry's Ability animation event, send named start and stop events to the
 * animator's event receiver, and set IsPlaying themselves without calling the base Play or Stop.
 * Evade, the two attacks, MegaDamage and Teleport cannot override it, while SpecialAttack, Death
 * and Respawn stop it.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroBehaviour_Whirlwind : AvatarBehaviour
    {
        private HeroParameters    _parameters;
        private AnimatorEventReceiver _animEvRec;
        
        /// <summary>
        /// String names sent to the animator's event receiver when the whirl starts and stops.
        /// </summary>
        public const string c_whirlStart = "WhirlStart";
        public const string c_whirlStop  = "WhirlStop";

        public override void Setup(Avatar owner)
        {
            base.Setup(owner);
            _animEvRec = owner.Geometry.animator.GetComponent<AnimatorEventReceiver>();
        }

        public override void Configure(PlayerParameters parameters)
        {
            base.Configure(parameters);
            _parameters = parameters as HeroParameters;
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            var id = (HeroAvatar.AvatarEvent)eventId;
            switch (id)
            {
                case HeroAvatar.AvatarEvent.Evade:
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                case HeroAvatar.AvatarEvent.SecondaryAttack:
                case HeroAvatar.AvatarEvent.MegaDamage:
                case HeroAvatar.AvatarEvent.Teleport: return false;
            }

            return true;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);

            var id = (HeroAvatar.AvatarEvent)eventId;
            switch (id)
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
            // IsPlaying is set before the animation events fire here, and in Stop it is cleared
            // after them.
            IsPlaying = true;
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_True);
            _animEvRec.AnimatorEvent(c_whirlStart);
        }

        public override void Stop()
        {
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);
            _animEvRec.AnimatorEvent(c_whirlStop);
            IsPlaying = false;
        }
    }
}
