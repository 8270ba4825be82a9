/*
 * Teleports a hero by shrinking it, jumping it to a destination and growing it back. Play raises
 * the local controller's movement, rotation and avatar-event disabling counters, and Stop restores
 * the full scale and lowers the same counters, so the two calls must stay paired. The routine
 * spends half of teleportTime scaling the root bone down along scaleCurve while steering the local
 * controller toward the origin. It then sets the position once and spends the other half scaling
 * back up before calling Stop.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HeroBehaviour_Teleport : AvatarBehaviour
    {
        [Header("Settings")]
        public float teleportTime = 1f;
        public AnimationCurve scaleCurve;
        
        
        protected HeroController    _controller;
        private Vector3             _fullScale;
        private Vector3             _destination;
        private Vector3             _origin;
        private Vector3             _initialPos;


        public override void Setup(Avatar owner)
        {
            base.Setup(owner);
            
            // The root bone's scale at setup is the full size that every Stop restores.
            _fullScale = _avatar.Geometry.rootBone.localScale;

            if (owner.IsLocalPlayer)
            {
                _controller = HeroController.Get(owner.PlayerCharacter);
            }
        }
        
        public override void Configure(PlayerParameters parameters)
        {
            base.Configure(parameters);
        }

        /// <summary>
        /// The four actions, Translate and Teleport cannot cut a teleport short; any other event
        /// may override it.
        /// </summary>
        public override bool CanBeOverridenBy(int eventId)
        {
            var id = (HeroAvatar.AvatarEvent) eventId;
            switch (id)
            {
                // actions
                case HeroAvatar.AvatarEvent.Evade:
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                case HeroAvatar.AvatarEvent.SecondaryAttack:
                case HeroAvatar.AvatarEvent.SpecialAttack:

                // uninterruptible
                case HeroAvatar.AvatarEvent.Translate:
                case HeroAvatar.AvatarEvent.Teleport: return false;
            }

            return true;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);
        }
        
        public override void Play(IEventData data)
        {
            base.Play(data);
            ToggleController(false);
        }

        public override void Stop()
        {
            base.Stop();
            
            _avatar.Geometry.rootBone.localScale = _fullScale;

            ToggleController(true);
        }
        
        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            if (_controller != null)
            {
                // data must be this class's EventData; origin and destination are read only when
                // there is a controller.
                _destination = (data as EventData).destination;
                _origin      = (data as EventData).origin;

                _initialPos  = _controller.transform.position;
            }

            float time      = 0f;
            // Each scale phase takes half the time; with teleportTime 1, each lasts 0.5 s.
            float scaleTime = teleportTime / 2;
            while (time < scaleTime)
            {
                // t climbs from 0 toward 1, and scaleCurve turns it into the blend factor between
                // full size and zero.
                var t = time / scaleTime;
                var c = scaleCurve.Evaluate(t);

                _avatar.Geometry.rootBone.localScale = Vector3.Lerp(_fullScale, Vector3.zero, c);

                if (_controller != null)
                {
                    _controller.MoveToPosition(Vector3.Lerp(_initialPos, _origin, c));
                }

                time += Time.deltaTime;
                yield return null;
            }

            if (_controller != null)
            {
                // Move to destination only once
                var fixedPos = _destination.WithY(_controller.transform.position.y);

                _controller.transform.position = fixedPos;
                _controller.MoveToPosition(fixedPos);
            }

            time = 0f;

            while (time < scaleTime)
            {
                var t = time / scaleTime;
                var c = scaleCurve.Evaluate(t);
                
                _avatar.Geometry.rootBone.localScale = Vector3.Lerp(Vector3.zero, _fullScale, c);
                
                time += Time.deltaTime;
                yield return null;
            }          
            
            // The loop ends before t reaches 1, so the full scale is set explicitly.
            _avatar.Geometry.rootBone.localScale = _fullScale;

            // Ending the routine through Stop restores the scale and the controller counters.
            Stop();
        }
        
        private void ToggleController(bool toggle)
        {
            if (_controller != null)
            {
                _controller.snapControllerGizmo       = toggle;
                // The flags act as counters: disabling adds 1 and enabling subtracts 1, so counts
                // held by other disablers are kept and each Play must be matched by a Stop.
                _controller.MovementDisablingFlags    += (toggle ? -1 : 1);
                _controller.RotationDisablingFlags    += (toggle ? -1 : 1);
                _controller.AvatarEventsDisablingFlags += (toggle ? -1 : 1);
            }
        }

        public class EventData : IEventData
        {
            public Vector3 origin;
            public Vector3 destination;
        }
    }
}
