/*
 * Clears the agent's objectives that match the set designation and priority when begun.
 */
namespace TalviNix
{
	public class AIForgetObjectivesAction : AIAction
	{
		public ObjectiveDesignation designation;
		public int priority;

		public override void Begin()
		{
			base.Begin();
			_agent.Objectives.Clear(designation, priority);
		}
	}
}
