/*
 * Primary-attack action that can hold its command for a random time. When holdTimeMin and
 * holdTimeMax are both non-zero, a successful command starts a hold of Random.Range(holdTimeMin,
 * holdTimeMax) seconds. Execute then ends the action itself once HasFinished reports the hold is
 * over. Otherwise the action counts as interruptible, and HasFinished is true at once.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossPrimaryAttackAction : AIBossControllerAction
    {
        public bool resetInputOnEventSuccess = true;

        public float holdTimeMin;
        public float holdTimeMax;

        float _startTime;
        float _currHoldTime;
        bool _holding;

        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
        }

        public override bool IsInterruptible()
        {
            // If hold time is 0, RND may be not set, so treat as interruptible
            return holdTimeMin == 0.0f || holdTimeMax == 0.0f;
        }

        public override bool HasFinished()
        {
            return !_holding || Time.time - _startTime > _currHoldTime;
        }

        /// <summary>
        /// This override replaces the parent's Execute without calling it, so the command logic is
        /// repeated here with the hold added.
        /// </summary>
        public override void Execute()
        {
            // set command based on implementation
            if (_controller == null)
            {
                return;
            }

            if (_waitForCommand && _controller.SendAvatarEvents)
            {
                _SetControllerCommand(true);
                if (_controller.lastEventSuccess)
                {
                    _waitForCommand = false;
                    _startTime = Time.time;

                    if (!IsInterruptible())
                    {
                        _currHoldTime = Random.Range(holdTimeMin, holdTimeMax);
                        _holding = true;
                    }

                    if (ExecutionTime)
                    {
                        ExecutionTime.Value = _startTime;
                    }
                }
                else
                {
                    // A rejected command is cleared only when resetInputOnEventSuccess is set;
                    // otherwise it stays true for the next attempt.
                    if (resetInputOnEventSuccess)
                    {
                        _SetControllerCommand(false);
                    }
                }
            }

            if (!IsInterruptible())
            {
                // While no hold has started, _holding is false, so HasFinished is true and a
                // non-interruptible action ends on that same step.
                if (HasFinished())
                {
                    End();
                }
            }
        }

        public override void End()
        {
            // base.End clears the command and _waitForCommand, and the hold state is reset after
            // it.
            base.End();

            _startTime = 0f;
            _holding = false;
        }

        protected override void _SetControllerCommand(bool value)
        {
            base._SetControllerCommand(value);
            _controller.PrimaryAttack = value;
        }
    }
}
