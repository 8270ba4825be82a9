/*
 * Abstract modifier stack for an AvatarState owner. It maps modifiable parameters onto the
 * avatar's weapon, that weapon's effect, and the state's hit and rage points. Setting OwnerEntity
 * caches these objects, but the weapon effect is looked up only when the state is the master. On
 * other instances the damage and rage-gain cases therefore fall back to 1 and ignore writes. Max
 * hit points are scaled by a multiplier the stack keeps itself, and damage is delegated to the
 * AvatarState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public abstract class AvatarStateModifierStack : ModifierStack
	{

		public override Entity OwnerEntity {
			get => base.OwnerEntity;
			// The owner must be an AvatarState with an avatar. The effect comes from ItemEffects
			// keyed by the weapon id, and the cast gives null if that entry is not an
			// AvatarWeaponEffect.
			set {
				base.OwnerEntity = value;
				_avatarState = OwnerEntity as AvatarState;
				_avatarWeapon = _avatarState.avatar.Weapon;
				if (_avatarState.isMaster)
					_avatarWeaponEffect = _avatarState.ItemEffects[_avatarWeapon.id] as AvatarWeaponEffect;
				// The multiplier starts again at 1 whenever the owner changes, so the current max
				// hit points count as the unscaled base.
				_maxHitpoinstMultiplier = 1f;
			}
		}

		public override float GetResource(ModifierStack.ModifiableParameters modifiableParameters) {
			switch (modifiableParameters) {
				case ModifiableParameters.AttackSpeedMultiplier:
					return _avatarWeapon.AttackSpeed;

				case ModifiableParameters.RageGainMultiplier:
					// Reports 1 when no weapon effect was cached.
					return _avatarWeaponEffect ? _avatarWeaponEffect.RageGainMultiplier : 1f;

				case ModifiableParameters.DamageMultiplier:
					return _avatarWeaponEffect ? _avatarWeaponEffect.DamageMultiplier : 1f;

				case ModifiableParameters.MaxHitpointsMultiplier:
					return _maxHitpoinstMultiplier;

				case ModifiableParameters.HitPoints:
					return _avatarState.HitPoints;

				case ModifiableParameters.Rage:
					return _avatarState.RagePoints;

				default:
					return 0f;
			}
		}

		/// <summary>
		/// Always reports success after triggering the combo for the issuing ids; no movement is
		/// applied here.
		/// </summary>
		public override bool Incapacitate(float time, Vector3 direction, List<EntityId> issuingIds = null) {
			//Specify incapacitation behaviour (if different from Roots. e.g. run in the opposite direction.
			Modifier.TriggerComboSuccess(issuingIds, "Gankorama");
			return true;
		}

		/// <summary>
		/// The multiplier cases add the delta and fall through to return it. HitPoints and Rage
		/// return the change seen after assignment, which can differ from value if the AvatarState
		/// properties limit it.
		/// </summary>
		public override float AddResource(ModifierStack.ModifiableParameters modifiableParameters, float value) {
			switch (modifiableParameters) {
				case ModifiableParameters.AttackSpeedMultiplier:
					_avatarWeapon.AttackSpeed += value;
					break;

				case ModifiableParameters.DamageMultiplier:
					if (_avatarWeaponEffect)
						_avatarWeaponEffect.DamageMultiplier += value;
					break;

				case ModifiableParameters.RageGainMultiplier:
					if (_avatarWeaponEffect)
						_avatarWeaponEffect.RageGainMultiplier += value;
					break;

				case ModifiableParameters.MaxHitpointsMultiplier:
					// Divides out the old multiplier to recover the base max, then applies the new
					// one. For example, a max of 200 at 1.0 with +0.5 becomes 200 × 1.5 = 300. The
					// multiplier must stay nonzero for this recovery to work.
					float prevMaxHitpoints = _avatarState.MaxHitPoints / _maxHitpoinstMultiplier;
					_maxHitpoinstMultiplier += value;
					_avatarState.MaxHitPoints = prevMaxHitpoints * _maxHitpoinstMultiplier;
					break;

				case ModifiableParameters.HitPoints:
					float prevHitpoints = _avatarState.HitPoints;
					_avatarState.HitPoints += value;
					return _avatarState.HitPoints - prevHitpoints;

				case ModifiableParameters.Rage:
					float prevRage = _avatarState.RagePoints;
					_avatarState.RagePoints += value;
					return _avatarState.RagePoints - prevRage;

				default:
					return value;
			}
			return value;
		}

		public override float ReceiveDamage(EntityId attacker, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None) {
			//Specify use of default actor damage receiving behaviour
			return _avatarState.ReceiveDamage(attacker, value, type, rageLevel);
		}

		public AvatarState GetAvatarState()
		{
			return _avatarState;
		}

		public AvatarWeapon GetHeroWeapon()
		{
			return _avatarWeapon;
		}

		public AvatarWeaponEffect GetHeroWeaponEffect()
		{
			return _avatarWeaponEffect;
		}

		#region Private

		private AvatarState _avatarState;
		private AvatarWeapon _avatarWeapon;
		private AvatarWeaponEffect _avatarWeaponEffect;

		/// <summary>
		/// Visible to subclasses. It is reset to 1 whenever the owner changes.
		/// </summary>
		protected float _maxHitpoinstMultiplier;

		#endregion
	}
}
