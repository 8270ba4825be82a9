/*
 * Destructible map obstacle that, on the master, spawns one weighted-random pickup each time it
 * dies, after that pickup's wait delay. _pickupReady limits this to one spawn per death and
 * respawn cycle.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix;
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix {
	public class ArenaPickupGeneratorActor : MapObstacleActor {
		[System.Serializable]
		public struct Pickup {
			public PrefabAssetReference actor;

			public float waitDelay;

			[Range(0.01f, 1f)]
			public float chance;
		}

		[Space]
		public Pickup[] pickups;

		private float _totalChance;

		private bool _pickupReady = true;

		/// <summary>
		/// Maps each pickup entry to where its range starts in a cumulative sum of chances.
		/// </summary>
		private Dictionary<Pickup, float> _pickupChances = new Dictionary<Pickup, float>();

		public override void OnStartMaster() {
			base.OnStartMaster();

			_totalChance = 0f;

			for (int i = 0; i < pickups.Length; i++) {
				// Dictionary.Add throws if two entries compare equal, so every pickup entry must
				// differ in at least one field.
				_pickupChances.Add(pickups[i], _totalChance);

				_totalChance += pickups[i].chance;
			}
		}

		protected override void _Death() {
			base._Death();

			if (isMaster && _pickupReady) {
				StartCoroutine(_SpawnModifierPickup());

				_pickupReady = false;
			}
		}

		protected override void _Respawn() {
			_pickupReady = true;

			base._Respawn();
		}

		IEnumerator _SpawnModifierPickup() {
			//0. Break to make sure the spawner is in rest mode before start
			yield return null;

			// Picks the last entry whose start lies below the roll. With chances 0.5, 0.3 and 0.2
			// the starts are 0, 0.5 and 0.8; a roll of 0.6 skips index 2 (0.8) and selects index
			// 1.
			var ratio = Random.value * _totalChance;

			for (int i = pickups.Length - 1; i >= 0; i--) {
				if (_pickupChances[pickups[i]] < ratio) {
					var pickup = pickups[i];

					yield return new WaitForSeconds(pickup.waitDelay);

					// The spawned pickup is owned by this generator's Id and starts at its
					// position and rotation.
					GameManagers.Actors.Spawn(Id, pickup.actor.GetPrefab(), transform.position, transform.rotation);

					yield break;
				}
			}
		}
	}
}
