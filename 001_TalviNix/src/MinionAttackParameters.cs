/*
 * Minion attack asset with duration, damage and turn speed; the melee and shoot attack assets
 * derive from it.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "MinionAttackParameters", menuName = "TalviNix/Config/Minions/MinionAttack")]
	public class MinionAttackParameters : ScriptableObject
	{	
		public float 	duration = 0.3f;
		public float	damage = 20;

		[Space]
		public float	turnSpeed = 30;
	}
}
