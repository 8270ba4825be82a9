/*
 * Resets the given property in Execute, with executeOnce set on each Begin.
 */
namespace TalviNix
{
	public class AIResetPropertyAction : AIAction
	{
		public AIProperty property;

		public override void Begin()
		{
			base.Begin();
			executeOnce = true;
		}

		public override void Execute()
		{
			base.Execute();
			property.Reset();
		}
	}
}
