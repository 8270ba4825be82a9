/*
 * Spawns actors through GameManagers.Actors under one owner id and keeps a list of those it
 * tracks. Callers are told through OnActorAdded and OnActorRemoved. Awake must run first, since it
 * creates the list and resets the owner.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TalviNix
{
	//! Actor spawning and manager helper
	public class ActorSpawner : MonoBehaviour
	{
		public System.Action<Actor> OnActorAdded;
		public System.Action<Actor> OnActorRemoved;

		public EntityId owner;

		protected List<Actor> _activeActors;

		public virtual void Awake()
		{
			_activeActors = new List<Actor>();
			owner = EntityId.Invalid;
		}

		public Actor AddActor(GameObject prefab, Vector3 position, Quaternion rotation, System.Action<GameObject> actorCreatedCallback = null)
		{
			if (prefab && GameManagers.Actors != null)
			{
				// The optional callback is passed straight on to the spawn call.
				GameObject go = GameManagers.Actors.Spawn(owner, prefab, position, rotation, actorCreatedCallback);

				if(go)
				{
					var minion = go.GetComponent<BaseMinion>();
					
					// Only spawned objects that have a BaseMinion component are tracked and
					// returned; any other spawned object gets null and no OnActorAdded.
					if(minion)
					{
						_activeActors.Add(minion);
					
						if(OnActorAdded != null) OnActorAdded(minion);

						return minion;
					}
				}
			}
			
			return null;
		}

		public int GetActorCount()
		{
			if(_activeActors != null) return _activeActors.Count;
			
			return 0;
		}
		
		public bool RemoveActor(Actor minion, float delay = 1)
		{
			// Actors this spawner does not track are ignored and give false; tracked ones are
			// destroyed after the delay, one second by default.
			if(_activeActors.Contains(minion))
			{
				_activeActors.Remove(minion);

				minion.DestroyActor(delay);
				
				if(OnActorRemoved != null) OnActorRemoved(minion);
				
				return true;
			}

			return false;
		}

		public void RemoveAllActors()
		{
			// Walks the list from the end, destroys each actor at once and reports it, then clears
			// the list in one step.
			for(int i = _activeActors.Count - 1; i >= 0; i--)
			{
				_activeActors[i].DestroyActor(0);

				if(OnActorRemoved != null) OnActorRemoved(_activeActors[i]);
			}
			
			_activeActors.Clear();				
		}

		public Actor GetRandomActor()
		{
			// Returns null on an empty list, because Random.Range(0, 0) returns 0 and would index
			// past the end.
			if(_activeActors != null && _activeActors.Count > 0) return _activeActors[Random.Range(0, GetActorCount())];
			
			return null;
		}
	}
}
