/*
 * Runs the assigned dispatcher when the BaseMinion on the same object reports the Dead state; that
 * component must exist at Awake.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	public class MinionLootEvent : MonoBehaviour
	{
		public ItemDispatcher dispatcher;

		private BaseMinion _minion;

		private void Awake()
		{
			_minion = GetComponent<BaseMinion>();
			_minion.OnStateChanged += _OnStateChanged;
		}

		private void _OnStateChanged(Actor actor, Actor.States state)
		{
			if (state == Actor.States.Dead)
			{
				dispatcher.Run();
			}
		}
	}
}
