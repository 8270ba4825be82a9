/*
 * Melee minion attack asset that adds a list of hits, each with a duration and optional flak
 * settings.
 */
namespace TalviNix 
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "MinionMeleeAttackParameters", menuName = "TalviNix/Config/Minions/MinionMeleeAttack")]
	public class MinionMeleeAttackParameters : MinionAttackParameters
	{	
		public Hit[] hits;

		/// <summary>
		/// Returns null when hits is null or empty, otherwise caps index at the last entry: with 3
		/// hits, index 5 gives hits[2]. Callers must pass an index of 0 or more.
		/// </summary>
		public Hit GetHit(int index) 
		{
			return hits != null && hits.Length > 0 ? hits[Mathf.Min(index, hits.Length - 1)] : null;
		}
		[System.Serializable]
		public class Hit
		{
			public float duration;

			public bool useFlak;
			public float flakDamage;
			public float flakTime;
			public float flakRadius = 2.0f;
		}	
	}
}
