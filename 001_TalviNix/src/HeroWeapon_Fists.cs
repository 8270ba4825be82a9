/*
 * Drives fist attacks: a light combo, and a heavy attack that shows a boulder, sends stomp and
 * boulder-throw commands, and pushes the hero forward. PlayAction sets the combo level animation
 * before the base class starts the action. During a heavy attack, animator events send the
 * commands from the local player only. The boulder's visibility follows BoulderActive, which is
 * cleared when the phase leaves heavy step 3 or when the throw effect event arrives.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class HeroWeapon_Fists : HeroWeapon_Melee
    {
        private const int PhaseCombo_0 = 1;
        private const int PhaseCombo_1 = 2;
        private const int PhaseHeavyCombo_0 = 3;

        /// <summary>
        /// The setter ignores every value, so assignments to WeaponFlash on this weapon leave
        /// whatever the base getter reports.
        /// </summary>
        public override bool WeaponFlash
        {
            get => base.WeaponFlash;
            set {}
        }

        /// <summary>
        /// Shows or hides the geometry's Boulder transform only when the value changes. A missing
        /// Boulder entry is skipped by the null check.
        /// </summary>
        public bool BoulderActive
        {
            get => _boulderActive;
            protected set
            {
                if (_boulderActive == value) return;

                _boulderActive = value;
                _tCol.GetTransform("Boulder")?.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Reused command buffers. The stomp carries the weapon position's x and z; the boulder
        /// carries the hand's x, y, z followed by the throw point's x, y, z.
        /// </summary>
        AvatarItem.EffectParamsEventData _stompParamData = new AvatarItem.EffectParamsEventData(0, 2);
        AvatarItem.EffectParamsEventData _boulderParamData = new AvatarItem.EffectParamsEventData(0, 6);

        private BigFistGeometry _bigFist;
        private bool _boulderActive;
        private TransformsCollection _tCol;
        private HeroWeaponParams_Fist _fistParams;

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            // These components are looked up on the avatar geometry once. _bigFist may be null,
            // and StopAction allows for that.
            _bigFist = _avatar.Geometry.GetComponent<BigFistGeometry>();
            _tCol = _avatar.Geometry.GetComponent<TransformsCollection>();
            _fistParams = _parameters as HeroWeaponParams_Fist;

            if (avatar.IsLocalPlayer)
            {
                // Unlike the axe, the aim assist is set once here and kept for as long as the
                // fists are in use.
                _controller.maxAssistAngle = _fistParams.aimAssistAngle;
            }
        }

        public override void OnAnimatorEvent(string name)
        {
            switch (name)
            {
                // Events matched in this switch are not forwarded to the base class. The boulder
                // is shown on every copy during a heavy attack, while stomp and throw commands
                // come only from the local player.
                case ("BoulderActive"):
                    {
                        if (!_heavyAttack) break;
                        BoulderActive = true;
                        break;
                    }
                case ("Stomp"):
                    {
                        if (!_heavyAttack || !_avatar.IsLocalPlayer) break;
                        _SendStomp();
                        break;
                    }
                case ("BoulderThrow"):
                    {
                        if (!_heavyAttack || !_avatar.IsLocalPlayer) break;
                        _SendBoulderThrow();
                        break;
                    }
                default:
                    {
                        base.OnAnimatorEvent(name);
                        break;
                    }
            }
        }

        protected override void _OnAttackPhaseChanged(int phase)
        {
            base._OnAttackPhaseChanged(phase);

            if (_avatar.IsLocalPlayer)
            {
                _controller.ComboPhase = phase;
            }

            // The boulder is visible only in phase 3; every other phase hides it, including
            // Return.
            if (phase != 3)
            {
                BoulderActive = false;
            }
        }

        public override void StopAction(int actionId)
        {
            // Actions that are not playing are ignored entirely, so the base StopAction only ever
            // sees playing ones.
            if (!IsActionPlaying(actionId))
                return;

            var actId = (HeroWeapon.WeaponAction)actionId;

            if (actId == HeroWeapon.WeaponAction.RageAttack_2)
            {
                _bigFist?.StopFx(null);
            }

            base.StopAction(actionId);
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            switch ((HeroWeapon.WeaponAction)actionId)
            {
                // A light attack cannot interrupt a heavy attack. Each reset interrupts only while
                // its own attack is active. All three cases also need the base class to allow it.
                case (HeroWeapon.WeaponAction.Attack):
                    {
                        return (!_heavyAttack && base.CanBeInterruptedBy(actionId));
                    }
                case (HeroWeapon.WeaponAction.AttackReset):
                    {
                        return (_attack && base.CanBeInterruptedBy(actionId));
                    }
                case (HeroWeapon.WeaponAction.HeavyAttackReset):
                    {
                        return (_heavyAttack && base.CanBeInterruptedBy(actionId));
                    }
            }

            return base.CanBeInterruptedBy(actionId);
        }

        public override void PlayAction(int actionId)
        {
            var actId = (HeroWeapon.WeaponAction)actionId;

            switch (actId)
            {
                // Sets the combo level before the base class starts the action. Heavy requests
                // step 3, a light attack restarts at step 1, and a heavy reset sends nothing. This
                // runs on every copy, not only the local player.
                case (HeroWeapon.WeaponAction.HeavyAttack):
                    {
                        _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                            IntEventData.Create(PhaseHeavyCombo_0));
                        break;
                    }
                case (HeroWeapon.WeaponAction.Attack):
                    {
                        _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                            IntEventData.Create(PhaseCombo_0));
                        break;
                    }
                case (HeroWeapon.WeaponAction.HeavyAttackReset):
                    {
                        break;
                    }
            }

            base.PlayAction(actionId);
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData eventData)
        {
            // The throw effect event hides the held boulder and is not passed on to the base.
            if (effectEvent == HeroWeaponEffect_Fists.c_boulderThrowFx)
            {
                BoulderActive = false;
                return;
            }

            base.ItemEffectEventHandler(effectEvent, eventData);
        }

        private void _SendBoulderThrow()
        {
            var gTransform = WeaponGeometry.transform;
            Vector3 handPos = gTransform.position;
            Vector3 throwPos;
            Vector3 throwDir;
            AttackTarget target = _controller.GetCurrentTarget(out throwDir);

            // Without a target, the boulder goes the full max distance along the facing direction.
            // With a target, it goes along the aim direction by the horizontal distance clamped to
            // the allowed range: with min 3 and max 10, a target 15 away gives 10 and one 1 away
            // gives 3.
            if (target == null)
            {
                throwPos = transform.position + _controller.Direction * _fistParams.boulderMaxDistance;
            }
            else
            {
                throwPos = transform.position + throwDir *
                    Mathf.Clamp(VectorMath.V3DeltaMagnitudeXZ(transform.position, target.GetBallisticPoint()), 
                    _fistParams.boulderMinDistance, _fistParams.boulderMaxDistance);
            }

            _boulderParamData.commandId = HeroWeaponEffect_Fists.c_boulderThrowReq;
            _boulderParamData.data[0] = handPos.x;
            _boulderParamData.data[1] = handPos.y;
            _boulderParamData.data[2] = handPos.z;
            _boulderParamData.data[3] = throwPos.x;
            _boulderParamData.data[4] = throwPos.y;
            _boulderParamData.data[5] = throwPos.z;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _boulderParamData);
        }

        private void _SendStomp()
        {
            var gTransform = WeaponGeometry.transform;
            Vector3 pos = gTransform.position;

            _stompParamData.commandId = HeroWeaponEffect_Fists.c_stompReq;
            _stompParamData.data[0] = pos.x;
            _stompParamData.data[1] = pos.z;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _stompParamData);
        }

        /// <summary>
        /// While the phase stays 2, pushes the hero along the direction captured at the start, at
        /// the speed heavyAttackForwardThrust gives for the elapsed fixed time. Velocity is applied
        /// only while movement-disabling flags are set. The loop ends as soon as the phase leaves
        /// 2, or immediately if it was never 2.
        /// </summary>
        protected override IEnumerator _ForwardHeavyAttackRoutine()
        {
            var controller = _controller;
            float spd = 0.0f;
            float t = 0.0f;
            Vector3 fwDir = controller.Direction;

            while (_localAttackPhase == PhaseCombo_1)
            {
                spd = heavyAttackForwardThrust.Evaluate(t);

                if (controller.MovementDisablingFlags > 0)
                {
                    controller.MoveVelocity(fwDir * spd);
                    controller.MyRigidbody.MoveRotation(Quaternion.LookRotation(fwDir));
                }

                yield return new WaitForFixedUpdate();

                t += Time.fixedDeltaTime;
            }
        }
    }
}
