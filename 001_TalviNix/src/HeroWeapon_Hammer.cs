/*
 * Drives a hammer whose heavy attack ends in a hammer fall, plus a reset action that can send the
 * animation back into heavy step 2. Animator events send the fall command from the local player,
 * play vibration and local effects, and toggle _hammerDropExpired, which decides whether a
 * heavy-attack reset may interrupt.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HeroWeapon_Hammer : HeroWeapon_Melee
    {
        /// <summary>
        /// Here the heavy steps are phases 2 and 3.
        /// </summary>
        private const int PhaseHeavy_0 = 2;
        private const int PhaseHeavy_1 = 3;

        public GameFxAssetReference strike;
        
        Coroutine _hammerFxRoutine;
        /// <summary>
        /// False while a drop is allowed. It is set by HammerDropExpire and by using the drop, and
        /// cleared by HammerDropActivate.
        /// </summary>
        bool _hammerDropExpired = false;

        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);

            if (name == "HammerFall")
            {
                // Only the local player sends the fall command. The vibration, the strike effect
                // at ground height and the hit effect are not limited to the local player.
                if (_avatar.IsLocalPlayer)
                {
                    _HammerFall();
                }

                if (_inputFeedback && rageAttackVibration != null)
                {
                    _inputFeedback.PlayVibrationCurve(rageAttackVibration.GetCurve(CurveType.Vibration));
                }

                _HammerFallFx(_heroGeo.leftWepHitFxPos.position.WithY(0.0f));

                PlayHitFx(false, true, 0, 0);
            }
            else if (name == "HammerDropExpire")
            {
                _hammerDropExpired = true;
            }
            else if (name == "HammerDropActivate")
            {
                _hammerDropExpired = false;
            }
            else if (name == "RotationRootReset")
            {
                RotationRoot = false;
            }
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            if (actionId == (int)HeroWeapon.WeaponAction.HeavyAttackReset)
                return base.CanBeInterruptedBy(actionId) && _hammerDropExpired == false;
            
            return base.CanBeInterruptedBy(actionId);
        }

        /// <summary>
        /// Does not call the base. It records the phase for polling and, for the local player,
        /// releases all roots in every phase except heavy step 2.
        /// </summary>
        protected override void _OnAttackPhaseChanged(int phase)
        {
            _localAttackPhase = phase;

            if (_avatar.IsLocalPlayer)
            {
                _controller.ComboPhase = phase;

                if (phase != PhaseHeavy_0)
                {
                    MovementRoot = false;
                    WeaponFlash = false;
                    RotationRoot = false;
                    EvadeRoot = false;
                }
            }
        }

        public override void PlayAction(int actionId)
        {
            base.PlayAction(actionId);

            // Runs after the base class has started the reset.
            if (actionId == (int)HeroWeapon.WeaponAction.HeavyAttackReset && _avatar.IsLocalPlayer)
            {
                _HammerDrop();
            }
        }

        private void _HammerDrop()
        {
            // Marks the drop as used, so another reset cannot interrupt until HammerDropActivate.
            // From heavy step 3 it requests step 2 again.
            _hammerDropExpired = true;

            if (_localAttackPhase == PhaseHeavy_1)
            {
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel,
                        IntEventData.Create(PhaseHeavy_0));
            }
        }

        protected override IEnumerator _ForwardHeavyAttackRoutine()
        {
            return base._ForwardHeavyAttackRoutine();
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData eventData)
        {
            base.ItemEffectEventHandler(effectEvent, eventData);
        }



        AvatarItem.EffectParamsEventData _hammerFallEventData = new AvatarItem.EffectParamsEventData(0, 2);

        protected void _HammerFall()
        {
            // Sends the x and z of the left weapon hit point.
            _hammerFallEventData.commandId = HeroWeaponEffect_Hammer.c_hammerFall;
            _hammerFallEventData.data[0] = _heroGeo.leftWepHitFxPos.position.WithY(transform.position.y).x;
            _hammerFallEventData.data[1] = _heroGeo.leftWepHitFxPos.position.WithY(transform.position.y).z;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _hammerFallEventData);
        }
        
        protected void _HammerFallFx(Vector3 pos)
        {
            // Plays the strike effect only locally, passing the avatar id, the ground position and
            // the facing direction.
            GameManagers.Fx.Play(FxTarget.Local, strike, 
                new GameFxManager.PlayFxData(
                    _avatar.AvatarState.Id,
                    new Vector3[] { pos, transform.forward }
                ),
                out int f);
        }
    }
}
