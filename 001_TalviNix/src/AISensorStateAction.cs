/*
 * Switches a sensor's enabled flag to the given state on Begin.
 */
namespace TalviNix
{
	public class AISensorStateAction : AIAction
	{
		public AISensor sensor;
		public bool state;

		public override void Begin()
		{
			base.Begin();
			executeOnce = true;
			if(sensor != null)
				sensor.enabled = state;
		}
	}
}
