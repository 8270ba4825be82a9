/*
 * Axe asset extending the melee hero settings with hook throw and pull values: hit effect, throw
 * speed, damage, rage, range bounds and aim assist, pull timing and speed.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "HeroWeaponParams_Axe", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Axe")]
	public class HeroWeaponParams_Axe : HeroWeaponParams_Melee
	{
		[Header("Heavy Attack")]
		public GameFxAssetReference hookHitFx;

		public float 	hookThrowSpeed = 12;
		/// <summary>
		/// A LayerMask is a bitmask of layers picked in the inspector; here it names the layers
		/// that block the hook pull.
		/// </summary>
		public LayerMask	hookPullBlockingMask;
		public int 		hookThrowDamage = 15;
		public int 		hookThrowRage = 10;
		
		public float 	hookThrowMinRange = 10;
		public float 	hookThrowMaxRange = 60;
		public float  	hookThrowAimAssist = 15;
		[Space]
		public float 	hookPullFullSpeedTime = 0.4f;
		public float 	hookPullSpeed = 12;
	}
}
