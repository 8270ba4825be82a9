/*
 * Designer-edited settings asset for the lute ability's shock wave and its launch effect.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "AbilityItemParams_Lute", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Lute")]
	public class AbilityItemParams_Lute : Gadget_AbilityItemParams
	{
		[Header("FX")]
		public GameFxAssetReference effect;

		[Header("Projectile Params")]
		public float shockWaveSpeed = 4;
		public float shocKRadius = 5;
		/// <summary>
		/// Copied into the damage area's arc range at setup.
		/// </summary>
		public float shockArc = 180;
		public float damage = 4;
	}
}
