/*
 * Scyte asset extending the melee hero settings with a heavy dodge attack damage, 120, and a
 * backstab spread arc, 170.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "HeroWeaponParams_Scyte", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Scyte")]
	public class HeroWeaponParams_Scyte : HeroWeaponParams_Melee
	{
		[Space] 
		public int damageHeavyDodgeAttack = 120;
		public float backstabSpreadArc = 170;
	}
}
