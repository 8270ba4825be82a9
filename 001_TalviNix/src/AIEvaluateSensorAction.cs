/*
 * Marks the action execute-once and evaluates the assigned sensor a single time when the action
 * begins, skipping a missing sensor.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Evaluates a sensor
    /// </summary>
    public class AIEvaluateSensorAction : AIAction
    {
        public AISensor sensor;

        public override void Begin()
        {
            base.Begin();

            // only executes once
            executeOnce = true;
            if (sensor != null)
            {
                sensor.Evaluate();
            }
        }
    }
}
