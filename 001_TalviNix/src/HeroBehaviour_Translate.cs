/*
 * Moves a hero to a target position over a given time along translateCurve. For the local player,
 * the routine raises the controller's rotation and avatar-event disabling counters, steps the
 * controller from its start toward the target each frame, and then calls Stop. Stop zeroes the
 * rigidbody velocity and lowers the same counters. Remote avatars only wait out the duration.
 * Override stops the move for a fixed set of events, including another Translate.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HeroBehaviour_Translate : AvatarBehaviour
    {
        public AnimationCurve translateCurve;
        
        private HeroController _controller;
        
        public override void Setup(Avatar owner)
        {
            base.Setup(owner);

            if (owner.IsLocalPlayer)
            {
                _controller = HeroController.Get(owner.PlayerCharacter);
            }
        }
        
        /// <summary>
        /// Attacks, Evade and MegaDamage cannot take over a running translate; other events can.
        /// </summary>
        public override bool CanBeOverridenBy(int eventId)
        {
            var id = (HeroAvatar.AvatarEvent) eventId;
            switch (id)
            {
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                case HeroAvatar.AvatarEvent.SecondaryAttack:
                case HeroAvatar.AvatarEvent.SpecialAttack:
                case HeroAvatar.AvatarEvent.Evade: return false;
                    
                case HeroAvatar.AvatarEvent.MegaDamage: return false;
            }

            return true;
        }

        /// <summary>
        /// Does not call the base Override; it only stops the translate for the listed events.
        /// </summary>
        public override void Override(int eventId)
        {
            var id = (HeroAvatar.AvatarEvent) eventId;
            switch (id)
            {
                // Stop momentum...
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                case HeroAvatar.AvatarEvent.SecondaryAttack:
                case HeroAvatar.AvatarEvent.SpecialAttack:
                case HeroAvatar.AvatarEvent.Evade:
                    
                case HeroAvatar.AvatarEvent.Death:
                case HeroAvatar.AvatarEvent.Respawn:
                case HeroAvatar.AvatarEvent.MegaDamage:
                case HeroAvatar.AvatarEvent.Translate:
                case HeroAvatar.AvatarEvent.Teleport:
                case HeroAvatar.AvatarEvent.SuperMegaDamage:
                    Stop();
                    break;
            }
        }

        public override void Stop()
        {
            base.Stop();
            if (_avatar.IsLocalPlayer)
            {
                // Zeroing velocity keeps leftover momentum from carrying the hero past the target.
                _controller.MyRigidbody.velocity = Vector3.zero;

                // These decrements balance the increments at the start of the routine; the
                // movement counter is not touched by this behaviour.
                _controller.RotationDisablingFlags    -= 1;
                _controller.AvatarEventsDisablingFlags -= 1;
                
                _controller.snapControllerGizmo      = true;
            }
        }

        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            EventData translateData = (EventData) data;
            // For the local player only the target's x and z are used, and the height comes from
            // the controller.
            var pos  = _controller != null ? translateData.pos.WithY(_controller.transform.position.y) : translateData.pos;
            var time = translateData.time;
            
            if (_avatar.IsLocalPlayer)
            {
                _controller.RotationDisablingFlags += 1;
                _controller.AvatarEventsDisablingFlags += 1;
                
                _controller.snapControllerGizmo      = false;

                var initialPos = _controller.transform.position;
                float timeElapsed = 0f;
                // With time 0 or less the loop never runs, and the hero does not move before Stop.
                while (timeElapsed < time)
                {
                    // Example: time 2 with 0.5 s elapsed gives t = 0.25, which translateCurve maps
                    // to the blend between the start position and the target.
                    var t = timeElapsed / time;
                    var c = translateCurve.Evaluate(t);
                    
                    var newPos = Vector3.Lerp(initialPos, pos, c);

                    _controller.MoveToPosition(newPos);

                    timeElapsed += Time.deltaTime;
                    yield return null;
                }
            }
            else
            {
                // Remote avatars stay playing for the same duration before stopping.
                yield return new WaitForSeconds(time);
            }
            
            Stop();
        }

        public class EventData : IEventData
        {
            public Vector3 pos;
            public float time;
        }
    }
}
