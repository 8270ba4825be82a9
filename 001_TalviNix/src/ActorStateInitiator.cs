/*
 * When the Target object's Actor changes state, Run is called each time the new state equals the
 * configured state.
 */
using UnityEngine;
using TalviNix.Gameplay;

namespace TalviNix
{
	public class ActorStateInitiator : ActionInitiator
	{
		public Actor.States state;
		Actor _actor;

		void Start()
		{
			_actor = Target.GetComponent<Actor>();
			_actor.OnStateChanged += _OnStateChanged;
		}

		void _OnStateChanged(Actor actor, Actor.States s)
		{
			if (s == state)
			{
				Run();
			}
		}
	}
}
