/*
 * Drives a HeroController's special attack. Begin arms the action. While it is armed, each Execute
 * with no avatar event disabling flags sets SpecialAttack. If lastEventSuccess is then true, the
 * flag stays set and the action disarms; otherwise the flag is cleared and the attempt repeats on
 * a later tick. End clears the flag. Without a HeroController on the agent's owner the action does
 * nothing.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIVikingSpecialAttackAction : AIAction
    {
        private HeroController _controller = null;
        private bool _waitForAttack = false;
        
        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            if (agent.Owner)
                _controller = agent.Owner.GetComponent<HeroController>();
        }

        public override void Begin()
        {
            base.Begin();
            _waitForAttack = true;
        }

        public override void Execute()
        {
            base.Execute();
            
            if (_controller == null) return;
            
            if (_waitForAttack)
            {
                if (_controller.AvatarEventsDisablingFlags == 0)
                {
                    _controller.SpecialAttack = true;
                    if (_controller.lastEventSuccess)
                    {
                        _waitForAttack = false;
                        return;
                    }
                    
                    _controller.SpecialAttack = false;
                }
            }
        }

        public override void End()
        {
            base.End();

            if (_controller == null) return;
            _controller.SpecialAttack = false;
        }
    }
}
