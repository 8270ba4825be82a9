/*
 * Minion motion asset holding a duration, a speed and a speed curve; the evade asset reuses it
 * unchanged.
 */
namespace TalviNix 
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "MinionMotionParameters", menuName = "TalviNix/Config/Minions/MinionMotion")]
	public class MinionMotionParameters : ScriptableObject
	{	
		public float 		duration = 0.3f;
		public float		speed = 20;
		public AnimationCurve		speedCurve;
	}
}
