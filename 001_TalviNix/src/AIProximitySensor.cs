using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Collects the colliders that enter its trigger and hands each to _ColliderDetected on the
	/// next evaluation, once the agent is wired.
	/// </summary>
	public class AIProximitySensor : AISensor
	{
		private List<Collider>	_detected = new List<Collider>();

		private void OnTriggerEnter(Collider other)
		{
			if(!_detected.Contains(other))
				_detected.Add(other);
		}

		public override void Evaluate()
		{
			base.Evaluate();
			if(Agent == null)
				return;

			for(int i = 0; i < _detected.Count; i++)
			{
				// A collider destroyed since it entered is skipped.
				if(_detected[i] != null)
					_ColliderDetected(_detected[i]);
			}
			_detected.Clear();
		}

		protected virtual void _ColliderDetected(Collider c)
		{
		}
	}
}
