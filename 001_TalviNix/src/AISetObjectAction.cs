/*
 * Copies one object property's value into another in Execute, writing only when the two differ.
 */
namespace TalviNix
{
	public class AISetObjectAction : AIAction
	{
		public AIObjectProperty source;
		public AIObjectProperty destination;

		public override void Begin()
		{
			base.Begin();
			executeOnce = true;
		}

		public override void Execute()
		{
			base.Execute();
			if(source.Value != destination.Value)
			{
				destination.Value = source.Value;
			}
		}
	}
}
