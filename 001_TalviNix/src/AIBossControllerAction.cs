/*
 * Base action that switches one boolean command on the owner's BossController. Initialize caches
 * the controller from the agent's owner, and Begin arms _waitForCommand. While armed and the
 * controller sends avatar events, each Execute sets the command to true and then checks
 * lastEventSuccess. Subclasses choose which controller field the command drives by overriding
 * _SetControllerCommand, which does nothing here.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossControllerAction : AIAction
    {
        public AIFloatProperty ExecutionTime;
        protected BossController _controller;
        protected bool _waitForCommand;

        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            if (agent.Owner)
            {
                _controller = agent.Owner.GetComponent<BossController>();
            }
        }

        public override void Begin()
        {
            base.Begin();

            _waitForCommand = true;
        }

        public override void Execute()
        {
            base.Execute();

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
                    // Disarming here means the command is set only once per Begin, and
                    // ExecutionTime records the moment it succeeded.
                    _waitForCommand = false;

                    if (ExecutionTime)
                    {
                        ExecutionTime.Value = Time.time;
                    }
                }
                else
                {
                    // A rejected command is cleared so the next Execute retries from false.
                    _SetControllerCommand(false);
                }
            }
        }

        public override void End()
        {
            base.End();

            // reset command if a base value is provided
            if (_controller == null)
            {
                return;
            }

            _SetControllerCommand(false);
            _waitForCommand = false;
        }

        protected virtual void _SetControllerCommand(bool value)
        {
        }
    }
}
