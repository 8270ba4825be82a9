/*
 * Imitates a human aiming the boss cursor. Each Execute reads TargetPosition and measures the
 * target's velocity since the previous step. After a delay, longer when trackingSpeedCurve rates
 * the target's speed as harder, it picks a new aim point ahead of the target along its recent
 * direction, widened by a random yaw and a tracking error. Between estimates the aim point and
 * offset are held. The aim point plus a random offset becomes Cursor.DesiredPosition, and the
 * cursor's position is written back to CursorPosition. Nothing runs unless the owner's avatar
 * state is a BossAvatarState.
 */
using UnityEngine;

using TalviNix.Utils;

namespace TalviNix
{
    /// <summary>
    /// Estimates target position (physics-based estimation)
    /// </summary>
    public class AIBossMoveTargetEstimative : AIAction
    {
        [Header("Input properties")]
        public AIVector3Property TargetPosition;

        [Header("Output properties")]
        public AIVector3Property CursorPosition;

        [Header("Parameters")] 
        public float warpThreshold = 2.0f;
        public float trackingOvershoot = 10.0f;
        /// <summary>
        /// Half-width, in degrees, of the random yaw applied to the target's direction of travel.
        /// </summary>
        public float trackingSpreadAngle = 60.0f;
        public float minTrackingError = 1.0f;
        public float maxTrackingError = 3.0f;
        /// <summary>
        /// Seconds to wait between estimates; the curve's difficulty picks a value between the min
        /// and the max.
        /// </summary>
        public float minEstimationDelay = 1.0f;
        public float maxEstimationDelay = 2.0f;
        /// <summary>
        /// Multiplier range applied to the offset on every step that tracks.
        /// </summary>
        public float minRandomJitter = 1.0f;
        public float maxRandomJitter = 5.0f;
        public RangeCurve trackingSpeedCurve;

        private Vector3 _targetBias = Vector3.zero;
        private Vector3 _lastTargetPos = Vector3.zero;
        private Vector3 _computedTargetPos = Vector3.zero;
        private Vector3 _targetVelocity = Vector3.zero;

        private Vector3 _delta = Vector3.zero;

        private float _lastTargetPosTime;
        private float _lastTargetEstimationTime;
        private float _currentEstimationDelay;
        private bool _resetTarget;

        // Cached values
        private BossAvatarState _avatarState;
        private BossController _controller;
        private BossCursor _cursor;


        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);

            if (agent.Owner)
            {
                _controller = agent.Owner.GetComponent<BossController>();
                _cursor = _controller.Cursor;
                _avatarState = _controller.AvatarState as BossAvatarState;
            }
        }

        public override void Begin()
        {
            base.Begin();

            _resetTarget = true;
        }

        public override void Execute()
        {
            base.Execute();

            if (_controller == null || _controller.Cursor == null)
            {
                return;
            }

            if (_avatarState)
            {
                // Compute Target Position
                if (TargetPosition != null)
                {
                    var targetPosition = TargetPosition.Value;

                    _targetVelocity = Vector3.zero;

                    var currTime = Time.time;

                    // Estimate target
                    var initiateTracking = true;
                    var estimateTarget = true;

                    // This branch also runs on the step after a warp, because the warp branch sets
                    // _resetTarget again.
                    if (_resetTarget)
                    {
                        _computedTargetPos = targetPosition;
                        _resetTarget = false;
                    }
                    else
                    {
                        VectorMath.V3Sub(targetPosition, _lastTargetPos, out _delta);

                        // check for target warps
                        if (_delta.magnitude > warpThreshold)
                        {
                            _computedTargetPos = targetPosition;
                            _resetTarget = true;
                        }
                        else
                        {
                            var dt = currTime - _lastTargetPosTime;
                            if (dt > Mathf.Epsilon)
                            {
                                _targetVelocity = _delta / dt;
                                var targetSpeed = _targetVelocity.magnitude;

                                // Difficulty is used as a Lerp factor, which Mathf.Lerp clamps to
                                // 0–1.
                                var estimationDifficulty = trackingSpeedCurve.GetValue(targetSpeed);

                                // Compute a different delay to better mimic human behaviour
                                _currentEstimationDelay = Mathf.Lerp(minEstimationDelay, maxEstimationDelay, estimationDifficulty);

                                // check for estimation delay
                                if (currTime - _lastTargetEstimationTime > _currentEstimationDelay)
                                {
                                    // A stationary target gets no directed estimate and falls
                                    // through to the random direction below, but the estimation
                                    // clock still restarts.
                                    if (targetSpeed > Mathf.Epsilon)
                                    {
                                        _targetBias = Quaternion.Euler(0.0f, Random.Range(-trackingSpreadAngle, trackingSpreadAngle), 0.0f) * _delta.normalized;

                                        // Compute estimation error based on difficulty curve
                                        var targetError = Mathf.Lerp(minTrackingError, maxTrackingError, estimationDifficulty);

                                        // Example: trackingOvershoot 10, error Lerp(1, 3, 0.5) = 2
                                        // and a unit direction put the aim point 20 units from the
                                        // target. The same direction scaled later by jitter 3 adds
                                        // 3 more, so the cursor lands 23 units away.
                                        _computedTargetPos = targetPosition + _targetBias * trackingOvershoot * targetError;

                                        estimateTarget = false;
                                    }
                                    _lastTargetEstimationTime = currTime;
                                }
                                else
                                {
                                    // While the delay runs, the aim point and offset from the last
                                    // estimate stay unchanged.
                                    initiateTracking = false;
                                    estimateTarget = false;
                                }
                            }
                        }
                    }

                    // This runs on reset, warp and zero-dt steps, and on estimates of a stationary
                    // target; the offset becomes a random horizontal unit direction.
                    if (estimateTarget)
                    {
                        _targetBias = Quaternion.Euler(0.0f, Random.Range(0, 360), 0.0f) * Vector3.forward;

                    }

                    // apply behaviorParameters
                    if (initiateTracking)
                    {
                        // Both paths above leave _targetBias at unit length, so a jitter range of
                        // 1–5 places the cursor 1 to 5 units from the aim point.
                        var behaviorRandomResult = Random.Range(minRandomJitter, maxRandomJitter);

                        _targetBias *= behaviorRandomResult;
                    }

                    // Sample time and position update on every step, including waiting ones, so
                    // velocity is measured over a single step.
                    _lastTargetPosTime = currTime;
                    _lastTargetPos = targetPosition;

                    // Move cursor to target position
                    _controller.Cursor.DesiredPosition = _computedTargetPos + _targetBias;
                }

                if (CursorPosition)
                {
                    // Reads the cursor that was cached in Initialize.
                    CursorPosition.Value = _cursor.GetPosition();
                }
            }
        }

        public override void End()
        {
            base.End();

            if (_controller == null)
            {
                return;
            }
        }
    }

}
