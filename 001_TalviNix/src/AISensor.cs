/*
 * Base sensor with a time throttle: Run calls Evaluate only once more than updateInterval seconds
 * have passed since the last evaluation, and the first Evaluate initializes the sensor.
 */
using UnityEngine;

namespace TalviNix
{
	public class AISensor : MonoBehaviour 
	{
		public float	updateInterval;
		public int		lowerBias;
		public int		upperBias = 1;

		private float	_lastUpdateTime;
		protected bool	_initialized;

		public AIWaypointSet	WaypointSet { get; set; }
		public AIAgent			Agent { get; set; }

		protected virtual void Start ()
		{
			_lastUpdateTime = Time.time;
			// If Initialize ran before Start, this clears the flag and the next Evaluate
			// initializes again.
			_initialized = false;
		}

		public void Run ()
		{
			float time = Time.time;
			// The test is strictly greater, so an interval of 0 still skips repeat calls within
			// one frame, where Time.time does not change.
			if (time - _lastUpdateTime > updateInterval)
			{
				Evaluate ();
				_lastUpdateTime = time;
			}
		}

		public virtual void Initialize ()
		{
			_initialized = true;
		}

		public virtual void Evaluate ()
		{
			if (!_initialized)
			{
				Initialize ();
			}
		}
	}
}
