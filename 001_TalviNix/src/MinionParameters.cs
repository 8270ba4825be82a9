/*
 * Base minion stats asset: hitpoints, damage and rage generation, then, after an inspector gap,
 * speed, angular speed, acceleration, attack distance and attack duration.
 */
namespace TalviNix 
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "MinionParameters", menuName = "TalviNix/Config/Minions/Minion")]
	public class MinionParameters : ScriptableObject
	{	
		public float	hitpoints = 50;
		public float	damage = 20;
		public float	rageGeneration = 10;

		[Space]
		public float	speed = 15;
		public float	angularSpeed = 400;
		public float	acceleration = 8;
		public float	attackDistance = 5;
		public float	attackDuration = 0.5f;
	}
}
