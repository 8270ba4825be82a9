/*
 * Monster setup asset pairing an actor prefab reference with per-tier data: population bounds,
 * spawn interval, respawn delay, AI behaviours and parameter objects. Tier data is looked up
 * through GetData.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using TalviNix.Parameters;
	using UnityEngine;

	public class MonsterConfiguration : ScriptableObject
	{		
		[System.Serializable]
		public class TierData
		{
			public int tier;

			public int minPopulationSize = 1;
			public int maxPopulationSize = 1;
			public float spawnInterval = 0.5f;
			public float respawnDelay;

			public AIModuleBehaviourConfig[] aiBehaviours;

			public ParameterObject[] parameters;
		}

		public PrefabAssetReference actor;

		/// <summary>
		/// The base version returns null for every tier; a subclass has to override it to supply
		/// TierData.
		/// </summary>
		public virtual TierData GetData(int tier)
		{
			return null;
		}
	}
}
