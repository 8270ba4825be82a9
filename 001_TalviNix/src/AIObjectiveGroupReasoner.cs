/*
 * Picks one objective from all listed groups: each objective in turn is placed in scanObjective
 * and evaluated, then selection runs with the winner left in scanObjective.
 */
namespace TalviNix
{
	public class AIObjectiveGroupReasoner : AIReasoner 
	{		
		public AIObjectiveProperty		scanObjective;
		public AIObjectiveGroup[]	groups;

		private AIObjective		_resultObjective;
		private AIObjective		_scanObjective;

		public override void Think ()
		{
			_Reset ();
    		_resultObjective = null;
			for (int i = 0; i < groups.Length; i++)
			{
				foreach (AIObjective	o in groups[i].Objectives)
				{
					_scanObjective = o;
					scanObjective.Objective = o;
					_Evaluate ();
				}
			}
			scanObjective.Objective = _resultObjective;
			_Select ();
		}

		protected override void _AppraisalUpdated ()
		{
			// Keeps the objective under scan when called, so the last call during Think decides
			// the result; if there is none, scanObjective ends null.
			_resultObjective = _scanObjective;
		}
	}
}
