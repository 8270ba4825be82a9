/*
 * Melee attack that can dash toward a predicted target position using a motion from the minion's
 * motion controller. Initialize enables target velocity tracking when leading is on, and Play
 * looks up the motion once and caches its average speed multiplier. The attack routine freezes
 * rotation (and movement when there is no motion) and waits until CanStart. It then sets the
 * motion speed so the dash covers the distance to the estimated position and plays it. It turns
 * toward that position for the attack duration, then clears the speed override and stops the
 * controller.
 */
using System.Collections;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    public class MinionTargetAttackBehaviour : MinionMeleeAttackBehaviour
    {
        private Vector3 _targetVelocity = Vector3.zero;
        private Vector3 _estimatedTargetPos = Vector3.zero;
        private MinionMotionBehaviour _motion;
        private float _avgSpeedMultiplier;
        private MinionTargetAttackParameters _targetParams;
        
        public override void Initialize(MinionAttackController controller)
        {
            base.Initialize(controller);
            if(this._parameters)
            {
                _targetParams = this._parameters as MinionTargetAttackParameters;
                if(_targetParams != null && _targetParams.leadTarget)
                {
                    this._attackController.computeTargetVelocity = true;
                }
            }
        }

        public override void Play()
        {
            base.Play();
            // The motion lookup happens only once; later plays reuse the cached motion and
            // multiplier.
            if(this.motionId != -1 && this._motion == null)
            {
                this._motion = this._minion.MotionController.GetMotion(this.motionId);
                this._avgSpeedMultiplier = this._motion.GetAvgSpeedMultiplier();
            }
        }

        private float _EstimateTargetPosition()
        {
            // Velocity keeps its heading but its speed is capped at leadSpeedClamp.
            this._targetVelocity = this._attackController.TargetVelocity.normalized * Mathf.Clamp(this._attackController.TargetVelocity.magnitude, 0, this._targetParams.leadSpeedClamp);

            // With a percentage chance, the target is projected ahead over the motion duration and
            // then pulled back by a random drag.
            if (this._targetParams.leadTarget && UnityEngine.Random.Range(0, 100) < this._targetParams.leadProbability)
            {
                this._estimatedTargetPos = this._attackController.Target.position + this._targetVelocity * this._motion.Parameters.duration;
                var dragTime = Random.Range(0.0f, this._targetParams.leadDragRange);
                this._estimatedTargetPos -= _targetVelocity.normalized * dragTime;
            }
            else
            {
                this._estimatedTargetPos = this._attackController.Target.position;
            }
            // The returned speed covers the distance within the motion duration, divided by the
            // average multiplier; 12 units over 0.5 s with a multiplier of 2 gives 12.
            return (this._estimatedTargetPos - this._minionTransform.position).magnitude / this._motion.Parameters.duration / this._avgSpeedMultiplier;
        }

        protected override IEnumerator _AttackAnimationRoutine()
        {
            this._minion.NavAgent.updateRotation = false;
            // Only attacks without a motion halt the nav agent; rotation is frozen in both cases.
            if(this.motionId == -1)
            {
                this._minion.NavAgent.isStopped = true;
            }
            this._minion.MovementState = false;

            // Target estimation and direction are taken only after CanStart turns true.
            yield return new WaitWhile(()=>!this.CanStart);

            if(this.motionId != -1)
            {
                _motion.SpeedOverride = this._EstimateTargetPosition();
            }
            else
            {
                this._estimatedTargetPos = this._attackController.Target.position;
            }
            // Direction is set before the motion plays; for attacks without a motion, it points at
            // the target's position at the start.
            this._minion.MotionController.Direction = _estimatedTargetPos - _minionTransform.position;

            if(this.motionId != -1)
            {
                this._minion.MotionController.Play(this.motionId);
            }

            var time = 0f;
            while(time < this._parameters.duration)
            {
                var deltaTime = Time.deltaTime;
                if(this._attackController.Target == null)
                {
                    this._attackController.Stop();
                    yield break;
                }

                // Turning aims at the fixed estimate, not the live target, so a leading dash keeps
                // facing the predicted point.
                Vector3 delta = this._estimatedTargetPos - this._minionTransform.position;
                var flatDelta = delta.WithY(0);
                if(flatDelta != Vector3.zero)
                {
                    var rotation = Quaternion.LookRotation(flatDelta);
                    this._minionTransform.rotation = Quaternion.RotateTowards(this._minionTransform.rotation, rotation, this._parameters.turnSpeed * deltaTime);
                }

                time += deltaTime;
                yield return null;
            }
            if(this.motionId != -1)
            {
                // Clearing the override keeps the estimated speed from carrying into the next play
                // of this motion.
                this._motion.SpeedOverride = 0;
            }
            this._attackController.Stop();
        }
    }
}
