/*
 * Runs the hero's evade dash. Play marks the evade as running and, on the master, raises the
 * PlayerEvade event. The behaviour routine turns the input direction into an evade animation
 * direction and then, for the local player only, moves the rigidbody each fixed step along speed
 * curves while movement input is disabled and incoming damage priority is raised. Remote avatars
 * only wait out the dash time. Stop undoes the animation, the movement lock and the damage
 * priority, and it runs at most once per evade because of the running flag.
 */
using static TalviNix.Events;
using UnityEngine;
using System.Collections;

namespace TalviNix
{
    public class HeroBehaviour_Evade : AvatarBehaviour
    {
        [Header("Evade")]
        public AnimationCurve forwardEvadeCurve;
        public AnimationCurve sideEvadeCurve;

        [Header("Sound")]
        public AudioSource evadeAudioSource;
        public AudioClipList evadeSounds;

        protected Vector3 _worldEvadeDirection = Vector3.zero;
        protected HeroController _controller;
        protected HeroParameters _parameters;

        /// <summary>
        /// One shared instance carries the evade direction to the animator; Stop sets it to zero
        /// and sends it again to end the evade animation.
        /// </summary>
        protected Vector2EventData _evadeEventData = new Vector2EventData(Vector2.zero);

        private EventData _eventData;

        private bool _running;

        /// <summary>
        /// Records whether this evade added to the controller's movement-disabling counter, so that
        /// Stop decrements the counter exactly once even when it is reached through both Override
        /// and the end of the routine.
        /// </summary>
        private bool _movementDisabled;

        private Vector3 _lastAvatarPos = Vector3.zero;

        /// <summary>
        /// These virtual properties are filled from HeroParameters in Configure and are read
        /// instead of the parameters, so a subclass can change them.
        /// </summary>
        public virtual bool CanAttackWhileEvading { get; set; }
        public virtual float DashSpeed { get; set; }
        public virtual float DashTime { get; set; }
        public override void Setup(Avatar owner)
        {
            base.Setup(owner);

            _eventData = new EventData();
            // The event payload is built once with the owner's room player and reused on every
            // PlayerEvade trigger.
            _eventData.player = owner.PlayerCharacter.RoomPlayer;
        }

        public override void Configure(PlayerParameters parameters)
        {
            base.Configure(parameters);

            _parameters = parameters as HeroParameters;

            if (_avatar.IsLocalPlayer)
            {
                _controller = HeroController.Get(_avatar.PlayerCharacter);
            }

            DashSpeed = _parameters.dashSpeed;
            DashTime = _parameters.dashTime;
        }

        public override void Stop()
        {
            base.Stop();

            // Without this guard, a second Stop would resend the zero animation and could
            // decrement the movement counter again.
            if (!_running)
            {
                return;
            }

            _running = false;

            _evadeEventData.value = Vector2.zero;
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Evade, _evadeEventData);

            if (_avatar.IsLocalPlayer || _avatar.AvatarState.isMaster)
            {
                if (_avatar.IsLocalPlayer && _movementDisabled)
                {
                    _movementDisabled = false;
                    _controller.MovementDisablingFlags--;
                }

                // Damage priority is reset here as well as during the dash, so an interrupted
                // evade never leaves the avatar at high priority.
                _avatar.AvatarState.ResetDamageReceiverPriority();
            }
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            switch ((HeroAvatar.AvatarEvent)eventId)
            {
                // Primary attacks and ability activation can never interrupt an evade; secondary
                // attacks can only when CanAttackWhileEvading is set, and every other event can.
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                case HeroAvatar.AvatarEvent.AbilityActivation:
                    return false;

                case HeroAvatar.AvatarEvent.SecondaryAttack:

                    if (CanAttackWhileEvading)
                    {
                        return true;
                    }
                    return false;
            }

            return true;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);

            switch ((HeroAvatar.AvatarEvent)eventId)
            {
                // A new evade, death, respawn, heavy damage, translation or teleport ends the
                // current evade at once.
                case HeroAvatar.AvatarEvent.Evade:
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

            _running = true;

            // Only the master raises the gameplay event, and only when evade data was supplied.
            if (data != null && (_avatar.AvatarState.isMaster))
                GameManagers.Events.Trigger("PlayerEvade", _eventData);
        }

        protected virtual AnimationCurve _GetForwardCurve()
        {
            return forwardEvadeCurve;
        }

        protected virtual AnimationCurve _GetSideCurve()
        {
            return sideEvadeCurve;
        }

        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            var evadeData = data as Vector2EventData;

            var worldSpaceEvade = true;

            if (_controller)
            {
                // When a controller is present, the input is flipped if MoveSpeed is negative;
                // Mathf.Sign returns 1 for zero, so zero speed leaves it unchanged.
                evadeData.value *= Mathf.Sign(_controller.MoveSpeed);
            }

            var move = evadeData.value;

            // A zero direction happens for remote players; the loop waits frame by frame until the
            // avatar's position changes and uses the normalized XZ movement as the direction.
            if (move.x == 0f && move.y == 0f)
            {
                _lastAvatarPos = _avatar.transform.position;

                // for remote players wait until they start moving
                var delta = Vector3.zero;

                do
                {
                    VectorMath.V3Sub(_avatar.transform.position, _lastAvatarPos, out delta);
                    _lastAvatarPos = _avatar.transform.position;

                    yield return null;
                }
                while (delta.magnitude == 0f);

                delta.Normalize();

                move.x = delta.x;
                move.y = delta.z;
            }

            var forwardEvade = _avatar.transform.forward;
            var rightEvade = _avatar.transform.right;

            // XZ - world, YW - local
            // We need to convert input 'joystick-like' direction to a 'WASD' input to put them in local space proper. 
            if (worldSpaceEvade)
            {
                _worldEvadeDirection.x = move.x;
                _worldEvadeDirection.z = move.y;

                move.y = Vector3.Dot(_worldEvadeDirection, _avatar.transform.forward);
                move.x = Vector3.Dot(_worldEvadeDirection, _avatar.transform.right);

                // Because the input is already in world space, the physics movement below uses the
                // world forward and right axes, not the avatar's.
                forwardEvade = Vector3.forward;
                rightEvade = Vector3.right;
            }

            _evadeEventData.value.x = move.x;
            _evadeEventData.value.y = move.y;

            // The animation event is sent between two fixed-update waits, so it is aligned with
            // the physics step.
            yield return new WaitForFixedUpdate();

            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.Evade, _evadeEventData);

            yield return new WaitForFixedUpdate();

            if (evadeAudioSource && evadeSounds)
            {
                evadeSounds.Play(ref evadeAudioSource);
            }

            // Falls back to 0.8 seconds, and to a speed of 70 below, when no HeroParameters were
            // configured.
            var evadeTime = 0.8f;

            if (_parameters)
            {
                evadeTime = DashTime;
            }

            if (_avatar.IsLocalPlayer)
            {
                const int beforeVulnerablePhase = 0;
                const int inVulnerablePhase = 1;
                const int afterVulnerablePhase = 2;

                var damageVulnerablePhase = beforeVulnerablePhase;
                // A counter, not a flag, so that several behaviours can disable movement at once;
                // Stop reverses this increment.
                _controller.MovementDisablingFlags++;
                _movementDisabled = true;

                var evadeSpeed = 70f;

                if (_parameters)
                {
                    evadeSpeed = DashSpeed;
                }

                var time = 0f;
                var evadeVector = new Vector2(evadeData.value.x, evadeData.value.y) * Mathf.Sign(_controller.MoveSpeed);

                damageVulnerablePhase = inVulnerablePhase;

                if (_avatar.AvatarState)
                {
                    // Raising the damage receiver priority marks the avatar as in its protected
                    // phase for most of the dash.
                    _avatar.AvatarState.SetDamageReceiverPriority(DamagePriority.High);
                }

                while (time < evadeTime)
                {
                    var timePercent = time / evadeTime;

                    // apply physics movement - linear evade speed - ignore current velocity for now. Turns out that it reads my mind better this way.
                    _controller.MoveTowards(_controller.MyRigidbody.position +
                        (forwardEvade * evadeVector.y * evadeSpeed * _GetForwardCurve().Evaluate(timePercent) +
                         rightEvade   * evadeVector.x * evadeSpeed * _GetSideCurve().Evaluate(timePercent)) * Time.fixedDeltaTime);

                    time += Time.fixedDeltaTime;

                    switch (damageVulnerablePhase)
                    {
                        case inVulnerablePhase:
                        {
                            // The protected phase ends once the remaining time falls below twice
                            // dashVulnerableTime; for example, with evadeTime 0.8 and
                            // dashVulnerableTime 0.1, the priority resets once time passes 0.6.
                            if (evadeTime - time < _parameters.dashVulnerableTime * 2f)
                            {
                                if (_avatar.AvatarState)
                                {
                                    _avatar.AvatarState.ResetDamageReceiverPriority();
                                }

                                damageVulnerablePhase = afterVulnerablePhase;
                            }

                            break;
                        }
                    }

                    yield return new WaitForFixedUpdate();
                }
            }
            else
            {
                // Remote avatars are moved by the network, so they only wait out the dash time
                // before stopping.
                yield return new WaitForSeconds(evadeTime);
            }

            // Ending through Stop clears the animation and, for the local player, restores
            // movement and damage priority.
            Stop();
        }
    }
}
