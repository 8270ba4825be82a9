/*
 * Drives the javelin's light and heavy attacks; the heavy attack is a surf. After a charge phase,
 * the local player is pushed along a velocity curve and steered toward input until the button is
 * released or the speed drops. Attack phase changes from the base weapon set the flash, the evade
 * root and the surf state. The Surfing property hides the shield and right weapon and tells the
 * weapon effect to switch surf damage on or off. PlayAction, StopAction and the heavy routine send
 * combo levels to the animator: 1 for light, 3 for heavy and 0 to end.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class HeroWeapon_Javelin : HeroWeapon_Ranged
	{
		#region Serialized / Public Members
		#endregion


		#region Private Members

        private HeroModifierStack             _heroStack;
        private HeroWeaponParams_Javelin _javParam;
        private HeroBehaviour_SurfboardEvade  _surfEvade;
        private AvatarItem.EffectCommandEventData _surfDamageEvData = new AvatarItem.EffectCommandEventData();
        /// <summary>
        /// Backing field for Surfing; attack phase 3 reads it directly instead of going through the
        /// setter.
        /// </summary>
        private bool                          _surfing;
        public bool Surfing
        {
            get { return _surfing; }
            protected set
            {
                // Skipping equal values keeps the slot toggling and the surf damage command from
                // being sent twice for one change.
                if (_surfing == value) return;
                _heroGeo.shieldSlot.gameObject.SetActive(!value);
                _heroGeo.rightWeaponSlot.gameObject.SetActive(!value);
                _surfDamageEvData.commandId = value ? HeroWeaponEffect_Javelin.c_surfDamageOnReq : HeroWeaponEffect_Javelin.c_surfDamageOffReq;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _surfDamageEvData);
                _surfing = value;
            }
        }
		#endregion

        #region IHeroWeaponPublic
        public override bool WeaponFlash
        {
            get => base.WeaponFlash;
            set
            {
                // Only a change is forwarded, so repeated sets do not resend the flash event.
                if (value == _weaponFlash) return;
                _weaponFlash = value;
                if (value)
                {
                    // The flash uses heavyAttackChargedColor on the left hand slot; false clears
                    // it by sending null.
                    _avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, HeroGeometry.WeaponFlashEventData.Create(heavyAttackChargedColor, HeroWeapon.WeaponSlot.LeftHandSlot));
                }
                else
                {
                    _avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, null);
                }
            }
        }

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            _heroStack = avatar.AvatarState.ModifierStack as HeroModifierStack;
            _javParam = Parameters as HeroWeaponParams_Javelin;
            _surfEvade = avatar.GetBehaviour<HeroBehaviour_SurfboardEvade>();
        }

        protected override void _OnAttackPhaseChanged(int phase)
        {
            base._OnAttackPhaseChanged(phase);
            // The javelin does not drive the controller's combo phase, so on the local player it
            // is held at 0.
            if(_avatar.IsLocalPlayer) _controller.ComboPhase = 0;
            // Phases 0 and 4 both end the attack state: flash off, weapon shown and surfing
            // stopped.
            if (phase == 0 || phase == 4)
            {
                WeaponFlash = false;
                WeaponGeometry.gameObject.SetActive(true);
                Surfing = false;
            }
            if (_heavyAttack)
            {
                switch (phase)
                {
                    case 2:
                        EvadeRoot = true;
                        WeaponFlash = true;
                        break;
                    case 3:
                        // Surf damage is switched off here while _surfing stays true, so the surf
                        // loop keeps moving the avatar until its own stop test.
                        if (_surfing)
                        {
                            _surfDamageEvData.commandId = HeroWeaponEffect_Javelin.c_surfDamageOffReq;
                            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _surfDamageEvData);
                        } 
                        EvadeRoot = false;
                        WeaponFlash = false;
                        break;
                }
            }
        }

        public override bool IsActionPlaying(int actionId)
        {
            switch ((WeaponAction)actionId)
            {
                case WeaponAction.Attack:
                    // A light attack counts as playing only in phase 1; from phase 2 on, the heavy
                    // check takes over.
                    return _localAttackPhase > 0 && _localAttackPhase < 2 && _attack;
                case WeaponAction.HeavyAttack:
                    return _localAttackPhase > 1 || _heavyAttack;
                default:
                    return base.IsActionPlaying(actionId);
            }
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            switch ((WeaponAction)actionId)
            {
                // Reset actions never interrupt a javelin attack.
                case WeaponAction.HeavyAttackReset:
                case WeaponAction.AttackReset:
                    return false;
                case WeaponAction.Attack:
                    return (!_heavyAttack && base.CanBeInterruptedBy(actionId));
                default:
                    return base.CanBeInterruptedBy(actionId);
            }
        }

        public override void StopAction(int actionId)
        {
            // Tested before base.StopAction, so the combo reset is sent only for an action that
            // was still running.
            if (IsActionPlaying(actionId))
            {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(0));
            }

            base.StopAction(actionId);
        }

        public override void PlayAction(int actionId)
        {
            // Starting a heavy attack during a light attack ends the light attack first. The heavy
            // routine sends combo level 3 itself, so only non-heavy actions send level 1 here.
            if (actionId == (int)WeaponAction.HeavyAttack && CanBeInterruptedBy(actionId) && IsActionPlaying((int)WeaponAction.Attack))
            {
                StopAction((int)WeaponAction.Attack);
            }
            else if (actionId != (int)WeaponAction.HeavyAttack)
            {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(1));
            }

            base.PlayAction(actionId);
        }

        protected override IEnumerator _HeavyAttackRoutine()
        {
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(3));
            yield return new WaitUntil(()=> _localAttackPhase > 1);
            MovementRoot = true;
            RotationRoot = true;
            Surfing = true;
            if (_avatar.IsLocalPlayer)
            {
                // speedMult is clamped at 0, so a negative movement speed modifier cannot reverse
                // the surf.
                float t = 0, speedMult = Mathf.Max(0, _heroStack.GetResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier));
                Vector3 direction = _controller.Direction.WithY(0);
                while (Surfing)
                {

                    float speed = _javParam.surfVelocityCurve.Evaluate(t) * speedMult;
                    // RotateTowards turns by at most surfMaxTurn × fixedDeltaTime radians per
                    // step, e.g. 3 and 0.02 give 0.06 rad. The result is normalized before it sets
                    // rotation and velocity.
                    direction = Vector3.RotateTowards(direction, _controller.Direction.WithY(0), _javParam.surfMaxTurn * Time.fixedDeltaTime, 0);
                    direction = direction.normalized;
                    _controller.SetRotation(Quaternion.LookRotation(direction, Vector3.up));
                    _controller.MoveVelocity(direction * speed);

                    t += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();

                    // The stop test runs only in phase 3: surfing ends when the secondary attack
                    // is released or the curve speed falls below minSpeed.
                    if (_localAttackPhase == 3 && (!_controller.SecondaryAttack || speed < _javParam.minSpeed))
                    {
                        Surfing = false;
                    }
                }
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(0));
            }

            // Wait until attack stance is over to disable attack.
            yield return new WaitUntil(()=> _localAttackPhase == 0);
            StopAction((int)WeaponAction.HeavyAttack);
        }
        #endregion
    }
}
