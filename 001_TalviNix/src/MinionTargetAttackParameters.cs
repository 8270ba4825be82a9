/*
 * Targeted minion attack asset combining the melee hit list with the same four lead fields the
 * shoot attack declares, lead off by default.
 */
using UnityEngine;
namespace TalviNix 
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "MinionTargetAttackParameters", menuName = "TalviNix/Config/Minions/MinionTargetAttack")]
	public class MinionTargetAttackParameters : MinionMeleeAttackParameters
	{
		public bool		leadTarget = false;
		public float 	leadProbability = 0;
		public float	leadDragRange = 0;
		public float 	leadSpeedClamp = 30;
	}
}
