/*
 * Places interaction objects when the match enters PLAY. Awake publishes the static Instance, and
 * each InteractionSpawner registers through it in its own Start, where it is indexed under every
 * type it lists. On the PLAY state change, each rule spawns from a random number of the
 * still-unused spawners of its type. ClearAndResetInteractions empties every registered spawner,
 * so a later PLAY can fill them again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class InteractionDirector : MonoBehaviour
	{
		public static InteractionDirector Instance { get; private set; }
		public InteractionSpawnRule[] rules;
		List<InteractionSpawner> _spawners;
		/// <summary>
		/// A spawner with several types sits in several lists, so Used filters it out of later
		/// rules once an earlier rule has spawned it.
		/// </summary>
		Dictionary<InteractionType, List<InteractionSpawner>> _interactionTypeMap;

		void Awake()
		{
			Instance = this;
			_spawners = new List<InteractionSpawner>();
			_interactionTypeMap = new Dictionary<InteractionType, List<InteractionSpawner>>();
		}

		void Start()
		{
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
			}
		}

		public void RegisterSpawner(InteractionSpawner spawner)
		{
			_spawners.Add(spawner);
			for (int i = 0; i < spawner.types.Length; i++)
			{
				List<InteractionSpawner> typeList = null;
				if (!_interactionTypeMap.TryGetValue(spawner.types[i], out typeList))
				{
					typeList = new List<InteractionSpawner>();
					_interactionTypeMap[spawner.types[i]] = typeList;
				}
				typeList.Add(spawner);
			}
		}

		public void ClearAndResetInteractions()
		{
			for (int i = 0; i < _spawners.Count; i++)
			{
				_spawners[i].ResetSpawner();
			}
		}

		List<InteractionSpawner> _GetSpawnersForType(InteractionType type)
		{
			List<InteractionSpawner> spawners = new List<InteractionSpawner>();
			List<InteractionSpawner> typeList = null;
			if (_interactionTypeMap.TryGetValue(type, out typeList))
			{
				for (int i = 0; i < typeList.Count; i++)
				{
					if (!typeList[i].Used)
						spawners.Add(typeList[i]);
				}
			}
			return spawners;
		}

		void _CreateInteractionSites()
		{
			for (int i = 0; i < rules.Length; i++)
			{
				List<InteractionSpawner> spawners = _GetSpawnersForType(rules[i].type);
				if (spawners.Count == 0)
					continue;
				spawners.Shuffle();
				// Integer Random.Range excludes maxCount, so minCount 1 and maxCount 3 gives 1 or
				// 2, which is then capped by the number of free spawners.
				int count = Random.Range(rules[i].minCount, rules[i].maxCount);
				count = Mathf.Min(count, spawners.Count);
				for (int j = 0; j < count; j++)
				{
					spawners[j].Spawn(rules[i].type);
				}
			}
		}

		void _OnMatchStateChanged(MatchManager.State state)
		{
			if (state == MatchManager.State.PLAY)
			{
				_CreateInteractionSites();
			}
		}
	}
}
