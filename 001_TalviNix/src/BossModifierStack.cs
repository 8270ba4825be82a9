/*
 * Adapts the avatar-state modifier stack for the boss. When the owner is assigned it caches the
 * boss avatar state, the boss weapon and the controller. It fixes the movement and attack speed
 * multipliers at 1 and discards any movement speed that is added. It passes incapacitation to the
 * boss state before the base handling.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class BossModifierStack : AvatarStateModifierStack
    {
        BossAvatarState _bAS;
        BossWeapon _bossWeapon;
        BossController _bossController;
        
        public override Entity OwnerEntity
        {
            get => base.OwnerEntity;
            // The setter casts the owner to BossAvatarState and reads its avatar's weapon, so it
            // assumes the owner is a boss state. The controller is taken from the shared singleton
            // at the moment of assignment.
            set
            {
                base.OwnerEntity = value;
                _bAS = OwnerEntity as BossAvatarState;
                _bossWeapon = _bAS.avatar.Weapon as BossWeapon;
                _bossController = BossController.instance;
            }
        }

        public override float GetResource(ModifierStack.ModifiableParameters modifiableParameters)
        {
            // Both multipliers always read as 1, whatever modifiers have added, so anything
            // reading them sees the boss at normal speed.
            switch (modifiableParameters)
            {
                case ModifierStack.ModifiableParameters.MovementSpeedMultiplier:
                    return 1f;
                case ModifierStack.ModifiableParameters.AttackSpeedMultiplier:
                    return 1f;
            }
            return base.GetResource(modifiableParameters);
        }

        public override float AddResource(ModifierStack.ModifiableParameters modifiableParameters, float value)
        {
            // A movement speed addition is reported back as applied but is not stored anywhere.
            // Attack speed and every other parameter go to the base stack.
            switch (modifiableParameters)
            {
                case ModifierStack.ModifiableParameters.MovementSpeedMultiplier:
                    return value;
            }
            return base.AddResource(modifiableParameters, value);
        }

        public override bool Incapacitate(float time, Vector3 direction, List<EntityId> issuingIds = null)
        {
            // The boss state is incapacitated first, and the base stack's result is what gets
            // returned.
            _bAS.Incapacitate();
            return base.Incapacitate(time, direction, issuingIds);
        }

        public BossWeapon GetWeapon()
        {
            return _bossWeapon;
        }

        public BossController GetBossController()
        {
            return _bossController;
        }
    }
}
