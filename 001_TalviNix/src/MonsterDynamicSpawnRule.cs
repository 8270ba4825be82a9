/*
 * Spawn rule asset with population bounds, a probability, a monster category and a loot table
 * override.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using TalviNix.Inventory;
	using UnityEngine;

	public class MonsterDynamicSpawnRule : ScriptableObject
	{
		public int minPopulations = 1;
		public int maxPopulations = 1;
		public float probability = 100;		//in 100% ( not 1.0 )
		public MonsterCategory category;

		public ItemDispatchTable lootTableOverride;

		public virtual void Initialize()
		{
				
		}

		/// <summary>
		/// Here Evaluate always returns false and Initialize does nothing; both are virtual so
		/// subclasses can replace them.
		/// </summary>
		public virtual bool Evaluate()
		{
			return false;
		}

	}
}
