/*
 * Hero player objective that counts as active while the hero's weapon is playing. It measures a
 * position's distance to the active damage of the weapon or, if the weapon has none, of the
 * ability item.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIVikingObjective : AIPlayerObjective, IAIThreat 
	{
		private HeroWeapon			_weapon;
		private AvatarItemEffect	_weaponEffect;
		private Gadget				_abilityItem;
		private AvatarItemEffect	_abilityItemEffect;

		public override AvatarState	AvatarState {
			set {
				// The base setter runs first, so _avatarState is set before the weapon, the
				// ability item and their effects are looked up by id.
				base.AvatarState = value;
				if (_avatarState != null)
				{
					_weapon = _avatarState.avatar.Weapon as HeroWeapon;
					_weaponEffect = _avatarState.ItemEffects[_weapon.id];
					_abilityItem = (_avatarState.avatar as HeroAvatar).AbilityItem;
					_abilityItemEffect = _avatarState.ItemEffects[_abilityItem.id];
				}
			}
		}

		public bool IsActive ()
		{
			return _weapon.IsPlaying ();
		}

		public float GetDistanceToDamageTelegraph (Vector3 position)
		{
			DamageType damageType;
			if (_weapon.GetActiveDamage (out damageType))
			{
				return _weaponEffect.GetDistanceToDamage (position, Vector3.zero, damageType);
			}
			if (_abilityItem.GetActiveDamage (out damageType))
			{
				return _abilityItemEffect.GetDistanceToDamage (position, Vector3.zero, damageType);
			}
			// float.MaxValue means that neither the weapon nor the ability item has active damage.
			return float.MaxValue;
		}
	}
}
