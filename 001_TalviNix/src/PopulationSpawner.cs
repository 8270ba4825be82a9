/*
 * Spawns groups of minions at points in a sample area and keeps each group's size and respawn
 * cycle. Groups are added through the public methods. Spawn starts each group's chain: a timed job
 * calls _Spawn, which creates one minion and schedules the next until the group is full.
 * _populationsMap links every live minion to its group, so the removal handler can tell when a
 * group dies out and then respawn or drop it. Spawning is driven by player-distance events from a
 * SceneGridEvent or by outside calls to Spawn, Stop and Freeze.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using TalviNix.Parameters;
using Action = System.Action;
using TalviNix.Inventory;
using TalviNix.Utils;

namespace TalviNix {
	public class PopulationSpawner : BaseMinionSpawner {
		public MonsterCategory[] categories;
		public bool register = true;
		public LocationSampleArea spawnArea;
		public float navMeshValidationRange = 10f;
		public string triggerTag;
		public int spawnDistance;
		public int despawnDistance;
		public AIModuleBehaviourConfig[] agentConfigs;
		private List<MonsterPopulation> _table;
		private List<SpawnPopulation> _populations;
		private Dictionary<BaseMinion, SpawnPopulation> _populationsMap;
		private bool _spawning;
		private bool _checkPopulations;
		private SceneGridEvent _gridEvent;

		#region BaseMinionSpawner
		public override void Awake () {
			base.Awake ();
			_populations = new List<SpawnPopulation>();
			_populationsMap = new Dictionary<BaseMinion, SpawnPopulation>();
			_spawning = false;
			_checkPopulations = false;
			OnMinionRemoved += _OnMonsterRemoved;
			// The distance events are hooked up only when a tag is set, and a SceneGridEvent must
			// then be on the same object.
			if (!string.IsNullOrEmpty (triggerTag)) {
				_gridEvent = GetComponent<SceneGridEvent>();
				_gridEvent.targetTag = triggerTag;
				_gridEvent.OnLocalizeDistance += _OnPlayerLocalized;
			}
		}

		void Start () {
			if (register && MonsterDirector.Instance) {
				MonsterDirector.Instance.RegisterSpawner (this);
			}
		}

		void OnTriggerEnter (Collider other) { }
		void OnTriggerExit (Collider other) { }

		public override void GetRandomLocation (out Vector3 position, out Quaternion rotation) {
			spawnArea.GetPoint (out position, out rotation);
		}
		#endregion

		#region POPULATION_API
		public void AddPopulation (MonsterPopulation population) {
			var spawnPopulation = new SpawnPopulation { 
				population = population, 
				actors = new List<BaseMinion> (),
				spawnedCount = 0
			};
			spawnPopulation.Setup();
			_populations.Add (spawnPopulation);

			if (_spawning) {
				spawnPopulation.SpawnNext (_Spawn);
			}
		}

		public void RemovePopulation (MonsterPopulation population, bool removeActors) {
			var idx = _populations.FindIndex(p => p.population == population);
			if (idx >= 0) {
				var spawnPopulation = _populations [idx];
				spawnPopulation.AbortSpawn ();
				_populations.RemoveAt(idx);
				if (removeActors) {
					_Despawn (spawnPopulation, false);
				}
			}
		}

		public void RemoveAllPopulations (bool removeActors) {
			for (int i = _populations.Count - 1; i >= 0; i--) {
				var spawnPopulation = _populations [i];
				spawnPopulation.AbortSpawn();
				if (removeActors) {
					_Despawn(spawnPopulation);
				}
			}
			_populations.Clear();
		}

		public void Spawn () {
			if (_spawning)
				return;

			_spawning = true;
			_CheckPopulations ();
		}

		public void Stop (bool removeActors = false) {
			if (!_spawning)
				return;

			_spawning = false;
			for (int i = 0;i < _populations.Count; i++) {
				_populations[i].AbortSpawn();
				if (removeActors) {
					_Despawn(_populations[i]);
				}
			}
		}

		/// <summary>
		/// Unlike Stop, Freeze always removes the live minions and rewinds the count by how many
		/// were alive, so the next Spawn rebuilds the same groups. For example, size 5 with 3 alive
		/// leaves spawnedCount at 2, and three minions are spawned again.
		/// </summary>
		public void Freeze () {
			if (!_spawning)
				return;
			
			_spawning = false;
			for (int i = 0;i < _populations.Count; i++) {
				_populations[i].AbortSpawn();
                _Despawn(_populations[i], true);
            }
		}

		public void UpdateTier () {
			for (int i = 0; i < _populations.Count; i++) {
				// This only marks the groups; the new tier, timings and a fresh size are read on
				// the next Setup call, which comes from SpawnNext or Respawn.
				_populations [i].setupPopulation = true;
			}
		}

		#endregion

		#region UTIL
		private void _OnPlayerLocalized (GameObject playerObject, int distance) {
			// Distances between spawnDistance and despawnDistance change nothing, so a player
			// lingering near one threshold does not toggle spawning back and forth.
			if (distance <= spawnDistance) {
				Spawn ();
			} else if (distance >= despawnDistance) {
				Freeze ();
			}
		}

		private void _OnMonsterRemoved (BaseMinion minion) {
			SpawnPopulation population = null;
			if (_populationsMap.TryGetValue (minion, out population)) {
				population.actors.Remove(minion);
				// A group counts as extinct only after it was fully spawned. With a zero respawn
				// delay it is one-shot and gets dropped; other groups respawn only while spawning
				// is on.
				if (population.IsExtinct()) {
					if (population.CanRespawn()) {
						if (_spawning) {
							population.Respawn(_Spawn);
						}
					} else {
						RemovePopulation(population.population, false);
					}
				}
			}
		}

		private void _CheckPopulations () {
			for (int i = 0; i < _populations.Count; i++) {
				_populations[i].SpawnNext(_Spawn);
			}
		}

		private void _Despawn (SpawnPopulation spawnPopulation, bool freeze = false) {
			var tmpCount = spawnPopulation.actors.Count;
			for (int i = 0; i < spawnPopulation.actors.Count; i++) {
				var minion = spawnPopulation.actors [i];
				// Removing the map entry first means _OnMonsterRemoved, which looks minions up in
				// this map, ignores these minions instead of editing the list being walked.
				_populationsMap.Remove (minion);
				RemoveMinion (minion, 2);
			}
			if (freeze) {
				// Freeze rewinds by the number that were alive, so only those minions are owed
				// again; a plain despawn lets Despawn reset or keep the count.
				spawnPopulation.Rewind(tmpCount);
			} else {
				spawnPopulation.Despawn();
			}
		}

		private void _Spawn (SpawnPopulation spawnPopulation) {
			var prefab = spawnPopulation.population.config.actor.GetPrefab ();
			// A missing prefab ends the chain, because no further SpawnNext is scheduled for this
			// group.
			if (prefab) {
				Vector3 position;
				Quaternion rotation;
				spawnArea.GetPoint (out position, out rotation);
				var minion = AddMinion (
					prefab, position, rotation, 
					obj => {
						if (obj != null) {
							var actor = obj.GetComponent<BaseMinion>();
							if (actor != null && spawnPopulation.currentData.parameters != null) {
								for (int i = 0; i < spawnPopulation.currentData.parameters.Length; i++) {
									actor.ParameterContainer.AddParameter(spawnPopulation.currentData.parameters[i]);
								}
							}
						}
					});
				
				if (minion != null) {
					spawnPopulation.spawnedCount++;
					spawnPopulation.actors.Add (minion);
					_populationsMap.Add (minion, spawnPopulation);
					var aiAgent = minion.GetComponent<AIAgent>();
						if (aiAgent != null) {
							// Spawner-wide behaviours are activated before the tier's own ones,
							// and Initialize runs only after all of them.
							if (agentConfigs != null && agentConfigs.Length > 0) { 
								for (int i = 0; i < agentConfigs.Length; i++) {
									aiAgent.ActivateBehaviour (agentConfigs [i]);
								}
							}
							if (spawnPopulation.currentData.aiBehaviours != null) {
								for (int i = 0; i < spawnPopulation.currentData.aiBehaviours.Length; i++) {
									aiAgent.ActivateBehaviour(spawnPopulation.currentData.aiBehaviours[i]);
								}
							}
						aiAgent.Initialize();
					}
					if (spawnPopulation.population.lootTableOverride != null) {
						var itemDispatcher = minion.GetComponent<ItemDispatcher>();
						if (itemDispatcher) {
							itemDispatcher.table = spawnPopulation.population.lootTableOverride;
						}
					}
					var colorable = minion.Geometry.GetComponent<IColorable>();
					if (colorable != null) {
						colorable.ColorableColor = spawnPopulation.GetTierColor();
					}
				} 
				// Each spawn schedules the next, so a group fills one minion per spawn interval. A
				// null minion is not counted, so the same slot is tried again.
				spawnPopulation.SpawnNext (_Spawn);
			}
		}
		#endregion  

		/// <summary>
		/// Holds one population's runtime state: its live actors, how many were spawned in the
		/// current cycle, the rolled size and the pending spawn job.
		/// </summary>
		private class SpawnPopulation {
			public MonsterPopulation population;
			public List<BaseMinion> actors;
			public int spawnedCount;
			public int size;
			public bool setupPopulation = true;
			public MonsterConfiguration.TierData currentData; 

			private Job _spawnJob;
			private float _respawnDelay;
			private float _spawnInterval;
			private int _tier;

			public void Setup () {
				if (setupPopulation) {
					// A negative tier, interval or delay on the population means the value comes
					// from the director's current tier or from that tier's data.
					_tier = population.tier >= 0 ? population.tier : MonsterDirector.Instance.CurrentTier;
					currentData = population.config.GetData (_tier);
					_spawnInterval = population.spawnInterval >= 0 ? population.spawnInterval : currentData.spawnInterval;
					_respawnDelay = population.respawnDelay >= 0 ? population.respawnDelay : currentData.respawnDelay;
					// Random.Range on ints excludes the upper bound, so the +1 makes the maximum
					// reachable: min 2 and max 4 give 2, 3 or 4.
					size = UnityEngine.Random.Range (currentData.minPopulationSize, currentData.maxPopulationSize + 1);
					setupPopulation = false;
				}
			}

			public void AbortSpawn () {
				if (_spawnJob != null) {
					_spawnJob.Kill();
					_spawnJob = null;
				}
			}

			public void Despawn () {
				// With a respawn delay the count resets, so the full group is spawned again; with
				// zero the count stays, so the one-shot group stays spent.
				if (_respawnDelay != 0) {
					spawnedCount = 0;
				}
				actors.Clear ();
			}

			public void Rewind (int count) {
				spawnedCount -= count;
				actors.Clear ();
			}

			public void SpawnNext (Action<SpawnPopulation> spawnCallback) {
				Setup();
				// Calls once the group is full spawn nothing more, so repeated Spawn calls do not
				// overfill it; a full group that died out while stopped respawns.
				if (spawnedCount >= size) {
					if (IsExtinct() && CanRespawn()) {
						Respawn(spawnCallback);
					}
					return;
				}
				// The wait uses _spawnInterval, so even the first minion appears only after one
				// interval.
				_spawnJob = Job.Create(_WaitForSpawn (_spawnInterval, spawnCallback), true);
			}

			public bool CanRespawn () {
				return _respawnDelay != 0;
			}

			public bool IsExtinct () {
				return actors.Count == 0 && spawnedCount >= size;
			}

			public void Respawn (Action<SpawnPopulation> spawnCallback) {
				Setup();
				if (CanRespawn()) {
					spawnedCount = 0;
					// Respawn waits the respawn delay, not the spawn interval, before the first
					// minion of the new cycle.
					_spawnJob = Job.Create(_WaitForSpawn(_respawnDelay, spawnCallback), true);
				}
			}

			public Color GetTierColor () {
				if (MonsterDirector.Instance) {
					return MonsterDirector.Instance.GetTierColor (_tier);
				}
				return Color.black;
			}

			private IEnumerator _WaitForSpawn (float waitTime, Action<SpawnPopulation> spawnCallback) {
				yield return new WaitForSeconds(waitTime);
				spawnCallback (this);
			}
		}
	}
}
