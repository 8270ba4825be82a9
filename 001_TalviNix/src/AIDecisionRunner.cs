/*
 * Holds the decision the agent is executing, switches it when the agent's pick changes, and runs
 * its actions every frame.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIDecisionRunner
    {
        AIDecision _currentDecision;

        public void Reset()
        {
            _currentDecision = null;
        }

        public void Run(AIDecision bestDecision)
        {
            // On a change, the old decision is deselected, which may start its cooldown, and its
            // actions are stopped before the new one is selected; a null pick leaves nothing
            // running.
            if (bestDecision != _currentDecision)
            {
                if (_currentDecision)
                {
                    _currentDecision.Deselect();
                    _currentDecision.StopActions();
                }
                _currentDecision = bestDecision;
                if (_currentDecision != null)
                    _currentDecision.Select();
            }

            if (_currentDecision != null)
            {
                _currentDecision.RunActions();
            }
        }

        public AIDecision GetCurrentDecision()
        {
            return _currentDecision;
        }

        /// <summary>
        /// Stops the actions without calling Deselect, so no cooldown starts and the running score
        /// is left unchanged.
        /// </summary>
        public void Stop()
        {
            if (_currentDecision != null)
            {
                _currentDecision.StopActions();
                _currentDecision = null;
            }
        }
    }
}
