/*
 * Base for trap behaviors: Activate marks the behavior active, and _EndBehavior, called by
 * subclasses when finished, lowers the actor's ActiveRoutines once per activation.
 */
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Base spell logic for traps
	/// </summary>
	public abstract class BaseTrapBehavior : MonoBehaviour
	{
		public float duration;

		protected BaseTrapActor _trapActor;
		bool _active;

		public virtual void Setup(BaseTrapActor trapActor)
		{
			_trapActor = trapActor;
		}

		public virtual void Activate()
		{
			_active = true;
		}

		public virtual void Stop()
		{
		}

		protected void _EndBehavior()
		{
			if (!_active)
				return;

			_trapActor.ActiveRoutines--;
			_active = false;
		}
	}
}
