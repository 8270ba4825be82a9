/*
 * Player objective for the boss avatar that never reports itself active and gives a damage
 * telegraph distance of 0.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIBossObjective : AIPlayerObjective, IAIThreat 
	{
		public bool IsActive ()
		{
			return false;
		}

		public float GetDistanceToDamageTelegraph (Vector3 position)
		{
			return 0f;
		}
	}
}
