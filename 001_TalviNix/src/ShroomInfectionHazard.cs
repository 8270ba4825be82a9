/*
 * Boss-activated hazard that spawns a wave of shroom minions through a MinionSpawner and stays
 * busy until the wave is over. Play starts the routine unless it is already in use. The routine
 * shows the map rim, configures and activates the spawner, and waits until the configured count
 * has spawned. It then waits until the static infection and spitter counters both reach zero, and
 * finally deactivates the spawner and hides the rim. When the match ends, every minion is
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class ShroomInfectionHazard : Actor, IBossActivable
	{
		public TalviNix.Assets.DataAssetReference parameters;

		public MinionSpawner minionSpawner;

		ShroomHazardParameters _parameters;

		Coroutine _infectionRoutine;
		bool _underUse;
		int _spawnedMinions;

		protected const int e_mapRim = 5;

		public override void OnStartMaster()
		{
			base.OnStartMaster();

			if (!string.IsNullOrEmpty(parameters.name))
				_parameters = MatchMode.Parameters.GetHazard(parameters.name) as ShroomHazardParameters;

			// These static counters are shared by all instances and decide when the routine
			// finishes, so they are zeroed at start.
			Modifier_ShroomInfection.s_totalInfections = 0;
			ShroomSpitterMinion.s_shroomSpitters = 0;
			minionSpawner.OnMinionAdded += _OnMinionAdded;

			GameManagers.Match.OnStateChanged += Match_OnStateChanged;
		}

		void Match_OnStateChanged(MatchManager.State state)
		{
			if (state == MatchManager.State.END)
			{
				foreach (var minion in BaseMinion.allMinions)
				{
					minion.DestroyActor(0);
				}
			}
		}

		protected override void OnDestroy()
		{
			if (GameManagers.Match != null)
				GameManagers.Match.OnStateChanged -= Match_OnStateChanged;

			base.OnDestroy();
		}

		#region IBossActivable Implementation
		public float GetBossCooldown()
		{
			return _parameters.bossActivationCooldown;
		}

		public bool IsReadyToUse()
		{
			return !_underUse;
		}

		public void Play()
		{
			if (!IsReadyToUse())
				return;

			if (_infectionRoutine != null)
				StopCoroutine(_infectionRoutine);

			_infectionRoutine = StartCoroutine(MicosisRoutine());
		}

		public void Stop()
		{
			Debug.LogError("STOP NOT IMPLEMENTED!");
		}
		#endregion



		/// <summary>
		/// Shows or hides the map rim on the hazard geometry when the rim event arrives.
		/// </summary>
		protected override void _OnControlEvent(int eventId, IEventData data)
		{
			base._OnControlEvent(eventId, data);

			if (eventId == e_mapRim)
			{
				if (Geometry != null)
					(Geometry as HazardGeometry).ShowMapRim = (data as BoolEventData).value;
			}
		}

		void _OnMinionAdded(BaseMinion baseMinion)
		{
			// Each spawn rerolls the spawner interval within the min–max range and counts toward
			// the wave.
			minionSpawner.spawnInterval = Random.Range(_parameters.minDelaySpawn, _parameters.maxDelaySpawn);
			_spawnedMinions++;
		}

		IEnumerator MicosisRoutine()
		{
			_spawnedMinions = 0;
			_controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);

			_underUse = true;

			// After one frame the spawner owner becomes one below Invalid, the marker
			// ShroomSpitterMinion replaces with the boss player's id.
			yield return null;

			//Assumes only a boss will call this.
			minionSpawner.owner = new EntityId(EntityId.Invalid.Value - 1);

			minionSpawner.spawnInterval = Random.Range(_parameters.minDelaySpawn, _parameters.maxDelaySpawn);
			minionSpawner.minionCount = _parameters.minionsSpawned;
			minionSpawner.maxMinionCount = _parameters.minionsSpawned;
			minionSpawner.Activate(PlayerEntity.bossPlayer);

			yield return new WaitUntil(() => _spawnedMinions >= _parameters.minionsSpawned);
			yield return new WaitUntil(() => 
				Modifier_ShroomInfection.s_totalInfections == 0 && ShroomSpitterMinion.s_shroomSpitters == 0);

			_underUse = false;
			minionSpawner.Deactivate(PlayerEntity.bossPlayer);
			_controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_False);
		}
	}
}
