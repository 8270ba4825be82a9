/*
 * On Begin, binds the bool property reference to the agent and writes the value.
 */
namespace TalviNix
{
	public class AISetBoolPropertyAction : AIAction
	{
		public AIBoolPropertyReference target;
		public bool value;

		public override void Begin()
		{
			base.Begin();
			target.Initialize(_agent);
			if(target.Property != null)
				target.Property.Value = value;
		}
	}
}
