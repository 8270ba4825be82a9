/*
 * Fires one of the controller's two special-attack triggers on every Execute: the primary one when
 * primaryTrigger is set, the secondary one otherwise. It uses the BossController cached from the
 * agent's owner, and if no controller was found, Execute does nothing.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIBossSpecialTriggersAction : AIAction
    {
        public bool primaryTrigger = true;

        protected BossController _controller;

        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            if (agent.Owner)
            {
                _controller = agent.Owner.GetComponent<BossController>();
            }
        }

        public override void Execute()
        {
            base.Execute();
            if (_controller == null)
            {
                return;
            }

            if (primaryTrigger)
            {
                _controller.SpecialAttackPrimaryTrigger();
            }
            else
            {
                _controller.SpecialAttackSecondaryTrigger();
            }
        }
    }
}
