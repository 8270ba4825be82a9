/*
 * Fist asset extending the melee hero settings with stomp effects and a boulder projectile: its
 * effects, speed, arch bounds, distance bounds, damage, radius and rage, plus an aim assist angle.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "HeroWeaponParams_Fist", menuName = "TalviNix/Config/Hero/Weapons/HeroWeaponParams_Fist")]
	public class HeroWeaponParams_Fist : HeroWeaponParams_Melee
	{
		[Space]
		public GameFxAssetReference stompFx;
		public GameFxAssetReference stopmHitFx;

		[Header("Boulder Attack")]
		[Space]

		public GameFxAssetReference boulderProjectile;
		public GameFxAssetReference boulderProjectileHitFx;
		public GameFxAssetReference boulderProjectileFloorHitFx;

		/// <summary>
		/// Boulder numbers have no initializers, so a new asset starts them at 0 until they are set
		/// in the inspector; only aimAssistAngle has a default, 20.
		/// </summary>
		public float boulderSpeed;
		public float boulderArchMin;
		public float boulderArchMax;

		public float boulderMinDistance;
		public float boulderMaxDistance;

		public float boulderDamage;
		public float boulderRadius;
		public float boulderRage;
		[Space]
		public float aimAssistAngle = 20;
	}
}
