/*
 * Plays a boss teleport: the avatar's geometry shrinks to zero while the local controller slides
 * toward the origin point, then the controller jumps to the destination and the geometry grows
 * back. Play takes movement away from the player by switching the controller off. Stop restores
 * full scale and control, whether it is reached at the end of the routine or through an overriding
 * event.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossBehaviour_Teleport : AvatarBehaviour
    {
        /// <summary>
        /// Tracks whether this behaviour currently has the controller enabled, so the disabler
        /// counters change only on a real state change.
        /// </summary>
        private bool _controllerActive = true;

        #region Subclasses

        public class EventData : IEventData
        {
            public Vector3 origin;
            public Vector3 destination;
        }

        #endregion

        #region Public Attributes

        [Header("Settings")]
        public float teleportTime;
        public AnimationCurve scaleCurve;

        #endregion

        #region Private Attributes

        /// <summary>
        /// Only set for the local player; when null, the routine still animates scale but moves
        /// nothing.
        /// </summary>
        protected BossController _controller;
        private Vector3 _fullScale;
        private Vector3 _destination;
        private Vector3 _origin;
        private Vector3 _initialPos;

        #endregion

        #region Avatar Overrides

        public override void Setup(Avatar owner)
        {
            base.Setup(owner);

            if (owner.IsLocalPlayer)
            {
                _controller = BossController.instance;
            }

            // Scale captured once at setup; both scale phases lerp against it and Stop resets to
            // it.
            _fullScale = owner.Geometry.transform.localScale;
        }

        public override void Play(IEventData data)
        {
            base.Play(data);
            ToggleController(false);
        }

        public override void Stop()
        {
            base.Stop();
            _avatar.Geometry.transform.localScale = _fullScale;
            ToggleController(true);
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            switch ((BossAvatar.AvatarEvent)eventId)
            {
                case BossAvatar.AvatarEvent.SpecialAttack:
                case BossAvatar.AvatarEvent.Death:
                case BossAvatar.AvatarEvent.Rage:
                case BossAvatar.AvatarEvent.Upgrade:
                    return true;
                default:
                    return false;
            }
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);
            // Any of the four events allowed to override a teleport ends it at once through Stop,
            // restoring scale and control.
            switch ((BossAvatar.AvatarEvent)eventId)
            {
                case BossAvatar.AvatarEvent.SpecialAttack:
                case BossAvatar.AvatarEvent.Rage:
                case BossAvatar.AvatarEvent.Death:
                case BossAvatar.AvatarEvent.Upgrade:
                    Stop();
                    break;
            }
        }

        #endregion

        #region Behaviour Routine

        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            if (_controller != null)
            {
                _destination = (data as EventData).destination;
                _origin = (data as EventData).origin;
                _initialPos = _controller.transform.position;
            }

            // Each phase gets half the total, so with teleportTime 1 the shrinking and the growing
            // take 0.5 seconds each.
            float scaleTime = teleportTime / 2f;

            float time = 0;
            while (time < scaleTime)
            {
                // Normalized time 0..1 is remapped through the curve, so the same t drives both
                // the shrinking and the slide toward the origin.
                float t = scaleCurve.Evaluate(time / scaleTime);
                _avatar.Geometry.transform.localScale = Vector3.Lerp(_fullScale, Vector3.zero, t);
                if (_controller != null) _controller.MoveToPosition(Vector3.Lerp(_initialPos, _origin, t));
                time += Time.deltaTime;
                yield return null;
            }

            if (_controller != null)
            {
                // Keeps the controller's current height and takes only X and Z from the
                // destination; the position is set directly and then passed to MoveToPosition.
                var p = _destination.WithY(_controller.transform.position.y);
                _controller.transform.position = p;
                _controller.MoveToPosition(p);
            }

            time = 0;
            while (time < scaleTime)
            {
                float t = scaleCurve.Evaluate(time / scaleTime);
                _avatar.Geometry.transform.localScale = Vector3.Lerp(Vector3.zero, _fullScale, t);
                time += Time.deltaTime;
                yield return null;
            }

            // The loop stops once time reaches scaleTime, possibly with the curve short of 1, so
            // full scale is forced here before Stop.
            _avatar.Geometry.transform.localScale = _fullScale;
            Stop();
        }

        #endregion

        #region Private Methods

        private void ToggleController(bool toggle)
        {
            if (_controller == null)
                return;

            // Repeated calls with the same value return here, keeping each increment of the
            // disabler counters paired with one decrement.
            if (_controllerActive == toggle)
                return;

            _controllerActive = toggle;
            _controller.snapControllerGizmo = toggle;
            _controller.MovementDisablers += toggle ? -1 : 1;
            _controller.RotationDisablers += toggle ? -1 : 1;
            _controller.SendAvatarEvents = toggle;
        }

        #endregion
    }
}
