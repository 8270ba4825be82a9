/*
 * ScriptableObject asset, created from the editor's Create menu, that adds the creeper's rage,
 * fire attack, automatic rage gain and stun values to the melee minion settings.
 */
using UnityEngine;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "CreeperMinionParameters", menuName = "TalviNix/Config/Minions/CreeperMinion")]
	public class CreeperMinionParameters : MeleeMinionParameters
	{
		[Header("Special Attack")]
		public float maxCreeperRage = 100;
		/// <summary>
		/// Seconds that the fire attack lasts; the geometry drains the belly over the same span.
		/// </summary>
		public float fireAttackTime = 10;
		/// <summary>
		/// Seconds SuperCreeperMinionAttack waits after the fire attack ends before it clears its
		/// fire animation flag.
		/// </summary>
		public float fireAttackRecover = 1;
		public int fireDamagePerTick = 60;
		public float fireDamageRate = 0.5f;
		public float fireAttackAngularSpeed = 100;
		
		[Header("Auto Rage Gain")]
		public float rageGainRate = 3;
		public float rageGainPerTick = 20;
		
		[Header("Stun and poise break")]
		public float poiseDamageDecayRate = 50;
		public float totalStunDamage = 400;
		public float minimumStunDamage = 100;
		public float stunDuration = 4;
	}
}
