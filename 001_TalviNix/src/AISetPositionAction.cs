/*
 * Each Execute records the agent's current world position in a vector property.
 */
namespace TalviNix
{
	public class AISetPositionAction : AIAction
	{
		public AIVector3Property position;

		public override void Begin()
		{
			base.Begin();
		}

		public override void Execute()
		{
			base.Execute();
			if(position && _agent)
				position.Value = _agent.transform.position;
		}
	}
}
