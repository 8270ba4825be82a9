/*
 * Each Execute copies the source object's world position into a vector property, and does nothing
 * if any of them is missing.
 */
namespace TalviNix
{
	public class AISetObjectPositionAction : AIAction
	{
		public AIObjectProperty source;
		public AIVector3Property position;

		public override void Begin()
		{
			base.Begin();
		}

		public override void Execute()
		{
			base.Execute();
			if(source && source.Value && position)
				position.Value = source.Value.transform.position;
		}
	}
}
