/*
 * Holds the rage-gain and damage multipliers that a weapon effect applies, plus two effect event
 * ids. Both multipliers start at 1, and subclasses read them through the protected getters, which
 * floor negative values at 0.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Weapons effect control
    /// </summary>
    public class AvatarWeaponEffect : AvatarItemEffect
    {
        /// <summary>
        /// Rage gain multiplier 
        /// </summary>
        public float RageGainMultiplier
        {
            get { return _rageGainMultiplier; }
            set { _rageGainMultiplier = value;}
        }
        private float _rageGainMultiplier = 1f;

        /// <summary>
        /// Damage multiplier
        /// </summary>
        public float DamageMultiplier
        {
            get { return _dmgMultiplier; }
            set { _dmgMultiplier = value;}
        }
        private float _dmgMultiplier = 1f;

        /// <summary>
        /// A negative setting such as -0.5 yields 0, so a damage multiplier can zero out damage but
        /// never invert it.
        /// </summary>
        protected virtual float _GetDamageMultiplierAbsolute()
        {
            return Mathf.Max(0f, _dmgMultiplier);
        }

        protected virtual float _GetRageGainMultiplierAbsolute()
        {
            return Mathf.Max(0f, _rageGainMultiplier);
        }
        

        public const ushort c_ItemEffectEvent_Hit = 50;
        public const ushort c_ItemEffectEvent_HitAlt = 51;
    }
}
