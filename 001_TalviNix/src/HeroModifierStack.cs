/*
 * Adapts the avatar-state modifier stack for heroes by mapping the generic parameters onto three
 * places: the hero controller, the evade behaviour and the hero avatar state. Root parameters read
 * and write the controller's integer disabling counters, so a modifier adds an amount to raise a
 * root and the same amount negated to release it. Speed, evade and ability damage multipliers are
 * running sums that start at 1. Anything not handled here falls through to the base stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class HeroModifierStack : AvatarStateModifierStack
    {
        /// <summary>
        /// These are set by the OwnerEntity setter. _heroEvade is looked up lazily, the first time
        /// an evade parameter is changed.
        /// </summary>
        HeroAvatarState _hAS;
        HeroController _heroController;
        HeroBehaviour_Evade _heroEvade;

        /// <summary>
        /// Additive sums, each starting at 1 (no change). The movement and evade sums are also
        /// built into the controller and evade speeds, so those speeds always equal base value ×
        /// sum.
        /// </summary>
        private float _mvSpeedMulti = 1f;
        private float _evadeSpeedMulti = 1f;
        private float _evadeTimeMulti = 1f;
        private float _abilityDamageMultiplier = 1f;
        
        public override Entity OwnerEntity
        {
            get => base.OwnerEntity;
            set
            {
                base.OwnerEntity = value;
                _hAS = OwnerEntity as HeroAvatarState;
                // The owner is assumed to be a HeroAvatarState. The controller is cached once here
                // and is not re-read later.
                _heroController = _hAS.Controller;
            }
        }

        public override float GetResource(ModifierStack.ModifiableParameters modifiableParameters)
        {
            switch (modifiableParameters)
            {
                // Root counters are returned as floats. Without a controller these cases break out
                // and return 0.
                case ModifierStack.ModifiableParameters.RotationRoots:
                    if (_heroController)
                    {
                        return _heroController.RotationDisablingFlags;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.MovementRoots:
                    if (_heroController)
                    {
                        return _heroController.MovementDisablingFlags;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.ActionRoots:
                    if (_heroController)
                    {
                        return _heroController.AvatarEventsDisablingFlags;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.EvadeRoots:
                    if (_heroController)
                    {
                        return _heroController.EvadeDisablingFlags;
                    }
                    break;
                
                // Without a controller this reads 0, not 1.
                case ModifierStack.ModifiableParameters.MovementSpeedMultiplier:
                    if (_heroController)
                    {
                        return _mvSpeedMulti;
                    }
                    break;

                // Cooldown and max hit points come from the avatar state rather than from a sum
                // stored in this class.
                case ModifierStack.ModifiableParameters.Cooldown:
                    return _hAS.CooldownRemaining;
                
                case ModifierStack.ModifiableParameters.MaxHitpoints:
                    return _hAS.MaxHitPoints;

                // Modifier_DamageBuff adds to this sum in Setup and subtracts from it in
                // OnDestroy.
                case ModifierStack.ModifiableParameters.AbilityDamageMultiplier:
                    return _abilityDamageMultiplier;

                default:
                    return base.GetResource(modifiableParameters);
            }

            return 0f;
        }

        public override float AddResource(ModifierStack.ModifiableParameters modifiableParameters, float value)
        {
            switch (modifiableParameters)
            {
                case ModifierStack.ModifiableParameters.RotationRoots:
                    if (_heroController)
                    {
                        // The float is truncated toward zero, so 1.9 adds 1 and -0.5 adds nothing.
                        _heroController.RotationDisablingFlags += (int) value;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.MovementRoots:
                    if (_heroController)
                    {
                        _heroController.MovementDisablingFlags += (int) value;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.ActionRoots:
                    if (_heroController)
                    {
                        _heroController.AvatarEventsDisablingFlags += (int) value;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.EvadeRoots:
                    if (_heroController)
                    {
                        _heroController.EvadeDisablingFlags += (int) value;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.MovementSpeedMultiplier:
                    if (_heroController)
                    {
                        // The old multiplier is divided out before the new sum is applied, so the
                        // base speed can always be recovered. For example, with a base of 6 and a
                        // sum of 1.5 the speed is 9; adding -0.5 gives 9 / 1.5 × 1.0 = 6.
                        _heroController.StrafeSpeed /= _mvSpeedMulti;
                        _heroController.ReverseSpeed /= _mvSpeedMulti;
                        _heroController.MoveSpeed /= _mvSpeedMulti;
                        _mvSpeedMulti += value;
                        _heroController.StrafeSpeed *= _mvSpeedMulti;
                        _heroController.ReverseSpeed *= _mvSpeedMulti;
                        _heroController.MoveSpeed *= _mvSpeedMulti;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.EvadeSpeed:
                    // The behaviour is fetched once and then cached. If the avatar has no evade
                    // behaviour, the change is dropped and the sum is not updated.
                    if (_heroEvade == null)
                    {
                        _heroEvade = _hAS.avatar.GetBehaviour<HeroBehaviour_Evade>();
                    }

                    if (_heroEvade)
                    {
                        // With a dash speed of 20 and a sum of 1, adding 0.25 gives 20 / 1 × 1.25
                        // = 25.
                        _heroEvade.DashSpeed /= _evadeSpeedMulti;
                        _evadeSpeedMulti += value;
                        _heroEvade.DashSpeed *= _evadeSpeedMulti;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.EvadeTime:
                    if (_heroEvade == null)
                    {
                        _heroEvade = _hAS.avatar.GetBehaviour<HeroBehaviour_Evade>();
                    }
                    if (_heroEvade)
                    {
                        _heroEvade.DashTime /= _evadeTimeMulti;
                        _evadeTimeMulti += value;
                        _heroEvade.DashTime *= _evadeTimeMulti;
                    }
                    break;
                
                case ModifierStack.ModifiableParameters.Cooldown:
                    // The value goes straight onto the remaining cooldown, so a negative value
                    // shortens it.
                    _hAS.CooldownRemaining += value;
                    break;

                case ModifierStack.ModifiableParameters.AbilityDamageMultiplier:
                    _abilityDamageMultiplier += value;
                    break;
                
                default:
                    // Unhandled parameters return whatever the base stack returns. Handled ones
                    // return the requested value, even when there was no controller or evade
                    // behaviour to apply it to.
                    return base.AddResource(modifiableParameters, value);
            }

            return value;
        }

        public HeroAvatarState GetAvatarState()
        {
            return _hAS;
        }

        /// <summary>
        /// Hero effects use this to reach the controller. It returns the value cached by the
        /// OwnerEntity setter, which is null until an owner is assigned.
        /// </summary>
        public HeroController GetHeroController()
        {
            return _heroController;
        }


        public override bool Incapacitate(float time, Vector3 direction, List<EntityId> issuingIds = null)
        {
            // The hero state is incapacitated first, taking direction before time; the base
            // stack's result is then returned.
            _hAS.Incapacitate(direction, time, false);
            return base.Incapacitate(time, direction, issuingIds);
        }
    }
}
