/*
 * Sensor that hands the agent to each action once, then runs every action, in array order, each
 * time the sensor evaluates.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIActionTask : AISensor 
	{
		public AIAction[] actions;

		public override void Initialize ()
		{
			base.Initialize ();
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].Initialize (Agent);
			}
		}

		public override void Evaluate ()
		{
			base.Evaluate ();
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].Run ();
			}
		}
	}
}
