/*
 * Moves the boss cursor toward the position read from bossTargetPos on every Execute. With
 * leadTarget set, it estimates the target's velocity from its movement since the previous step. It
 * then aims where a projectile of bossRangedProjectileSpeed would meet the target; without
 * leadTarget it aims at the target itself. A random horizontal bias is added before the result
 * becomes Cursor.DesiredPosition; its size depends on how hard trackingCurve rates the target's
 * speed. Begin flags a reset, so the first step after it measures no velocity.
 */
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// AI action used by boss AI to move cursor around to track target
    /// </summary>
    public class AIBossMoveTarget : AIAction
    {
        public AIVector3Property bossTargetPos;
        [Tooltip("Lead target when moving cursor")] public bool leadTarget;
        public float bossRangedProjectileSpeed;
        public float warpThreshold = 2.0f;
        public float minRandomBias;
        public float maxRandomBias;
        [Tooltip("Probability to choose a new random target biasing for each execution step")] public float biasJitterPercent;
        public float jitterLerpSpeed = 0.2f;
        [Tooltip("This curve maps target speed to tracking difficulty")] public RangeCurve trackingCurve;

        private BossController _controller;
        private BossAvatarState _avatarState;

        private Vector3 _targetBias = Vector3.zero;
        private Vector3 _lastTargetPos = Vector3.zero;
        private Vector3 _computedTargetPos = Vector3.zero;
        private Vector3 _targetVelocity = Vector3.zero;
        private float _lastTargetPosTime;
        private bool _resetTarget;

        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            if (agent.Owner)
            {
                _controller = agent.Owner.GetComponent<BossController>();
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

            var targetPos = bossTargetPos.Value;
            _targetVelocity = Vector3.zero;

            if (leadTarget)
            {
                // Update target velocity
                if (_resetTarget)
                {
                    _computedTargetPos = targetPos;
                    _resetTarget = false;
                }
                else
                {
                    var delta = targetPos - _lastTargetPos;

                    // A jump larger than warpThreshold in one step counts as a teleport, so no
                    // velocity is derived from it and the aim snaps to the target.
                    if (delta.magnitude > warpThreshold)
                    {
                        _computedTargetPos = targetPos;
                    }
                    else
                    {
                        var currTime = Time.time;
                        var dt = currTime - _lastTargetPosTime;
                        // If no time has passed since the last sample, the previous aim point is
                        // kept.
                        if (dt > Mathf.Epsilon)
                        {
                            _targetVelocity = delta / dt;
                            // When no lead solution exists, the code aims at the target's current
                            // position.
                            if (!MotionMath.GetLeadShootPosition(targetPos, _controller.transform.position, _targetVelocity, bossRangedProjectileSpeed, out _computedTargetPos))
                            {
                                _computedTargetPos = targetPos;
                            }
                        }
                    }
                }
                

                // Samples are taken only while leading, so turning leadTarget on mid-action
                // measures from the last leading step.
                _lastTargetPosTime = Time.time;
                _lastTargetPos = targetPos;
            }
            else
            {
                _computedTargetPos = targetPos;
            }

            // Biasing
            if (biasJitterPercent > 0.0f && trackingCurve != null)
            {
                // Randomly change target bias
                var newTargetBias = _targetBias;
                // Without leadTarget, or on a reset or warp step, _targetVelocity stays zero, so
                // the difficulty is read at speed 0.
                var targetSpeed= _targetVelocity.magnitude;
                var targetsDifficulty = trackingCurve.GetValue(targetSpeed);
                // Example: biasJitterPercent 20 and difficulty 0.5 give a threshold of 10, so the
                // integers 0–9 pass and the bias is re-rolled on about 10% of steps.
                if (Random.Range(0, 100) < biasJitterPercent * targetsDifficulty)
                {
                    // The new offset lies in the horizontal plane, with a length drawn between
                    // minRandomBias and maxRandomBias and scaled by difficulty.
                    newTargetBias = Random.onUnitSphere.WithY(0.0f);
                    newTargetBias = newTargetBias.normalized * Random.Range(minRandomBias, maxRandomBias) * targetsDifficulty;
                }

                // Apply bias based of lerp speed
                _targetBias = Vector3.Lerp(_targetBias, newTargetBias, jitterLerpSpeed);
            }

            // The bias persists between steps. Only a step that re-rolled moves it, by
            // jitterLerpSpeed of the way toward the new offset; other steps lerp it toward itself
            // and leave it unchanged.
            _controller.Cursor.DesiredPosition = _computedTargetPos + _targetBias;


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
