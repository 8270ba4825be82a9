/*
 * Abstract base for hero weapon settings: light and heavy attack damage and rage, each marked
 * modifiable through FloatModifiableParam, plus crit chance and crit damage.
 */
namespace TalviNix 
{
	using CustomParameters;
	using UnityEngine;

	public abstract class HeroWeaponParams : ItemParameters
	{
		[Header("Primary Attack")]
        [FloatModifiableParam("HeroAtkDamage", 0, 1000, 1)]
        public float		attackDamage;
        [FloatModifiableParam("HeroAtkRage", 0, 1000, 1)]
        public float		attackRage;

        [FloatModifiableParam("HeroHeavyAtkDamage", 0, 1000, 1)]
        public float		attackDamageHeavy = 75;
        [FloatModifiableParam("HeroHeavyAtkRage", 0, 1000, 1)]
        public float		attackRageHeavy = 40;

        /// <summary>
        /// Light attack damage and rage have no initializer and start at 0, while the heavy pair
        /// defaults to 75 and 40.
        /// </summary>
        public float	critChance		= 0.2f;
        public float	critDamage		= 2;
	}
}
