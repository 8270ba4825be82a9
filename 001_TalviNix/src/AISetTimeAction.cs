/*
 * Stores the current game time in seconds in a float property, with executeOnce set on Begin.
 */
using UnityEngine;

namespace TalviNix
{
	public class AISetTimeAction : AIAction
	{
		public AIFloatProperty time;

		public override void Begin()
		{
			base.Begin();
			executeOnce = true;
		}

		public override void Execute()
		{
			base.Execute();
			if(time)
				time.Value = Time.time;
		}
	}
}
