using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Base of the actions a decision runs while it is selected. The first Run after a start or
	/// a Stop calls Begin, every Run then calls Execute (only once with executeOnce, and not while
	/// a cooldown runs), and Stop calls End.
	/// </summary>
	public class AIAction : MonoBehaviour
	{
		public bool			executeOnce;

		protected AIAgent	_agent;

		private bool		_running;
		private bool		_executed;
		private float		_cooldownEnd;

		public virtual void Initialize(AIAgent agent)
		{
			_agent = agent;
		}

		public void Run()
		{
			if(!_running)
			{
				_running = true;
				_executed = false;
				Begin();
			}

			if(executeOnce && _executed)
				return;

			if(Time.time < _cooldownEnd)
				return;

			Execute();
			_executed = true;
		}

		/// <summary>
		/// Ends a running action; an action that never began is left alone.
		/// </summary>
		public void Stop()
		{
			if(!_running)
				return;

			_running = false;
			End();
		}

		/// <summary>
		/// Skips Execute for the next seconds; the cooldown outlasts a Stop.
		/// </summary>
		protected void _Cooldown(float seconds)
		{
			_cooldownEnd = Time.time + seconds;
		}

		public virtual void Begin()
		{
		}

		public virtual void Execute()
		{
		}

		public virtual void End()
		{
		}

		/// <summary>
		/// A decision with a non-interruptible action keeps its running score until all of its
		/// actions have finished.
		/// </summary>
		public virtual bool IsInterruptible()
		{
			return true;
		}

		public virtual bool HasFinished()
		{
			return true;
		}
	}
}
