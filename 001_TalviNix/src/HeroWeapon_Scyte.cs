/*
 * Specialises the melee weapon for a hero that can evade underground. Normal attacks are blocked
 * while the underground evade plays, and heavy attacks are allowed during it only when the evade
 * behaviour permits attacking. A heavy attack started during the evade becomes an underground
 * slash that stops the evade and dashes along the current facing until the attack phase returns to
 * 0. Rage attacks stop the evade before they start. On the master avatar, a HeavyDodgeAttackHit
 * animator event sends a slash with the HeavyDodgeAttack damage mode.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class HeroWeapon_Scyte : HeroWeapon_Melee
    {
        /// <summary>
        /// Seconds between the start and end commands of the dodge-attack slash.
        /// </summary>
        public float evadeAttackSlashTime = 0.5f;
		/// <summary>
		/// Thrust over time for the underground slash dash, sampled with the seconds elapsed since
		/// the dash began.
		/// </summary>
		public AnimationCurve evadeDashRoutine;

        /// <summary>
        /// Looked up from the avatar in Setup and read by the interrupt and play checks.
        /// </summary>
        private HeroBehaviour_EvadeUnderground _evadeBeh;

        private AvatarItem.EffectParamsEventData _attackEventData = new AvatarItem.EffectParamsEventData(0, 0);

        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);

            // Clears the rotation root on this event on every client.
            if (name.Equals("RotationRootReset"))
            {
                RotationRoot = false;
            }

            // The dodge-attack slash is started only on the master avatar state, whereas the base
            // slashes depend on the local player.
            if(_avatar.AvatarState.isMaster)
            {
                if(name == "HeavyDodgeAttackHit" && _heavyAttack)
                {
                    if (_slashRoutine != null)
                        StopCoroutine(_slashRoutine);

                    _slashRoutine = StartCoroutine(SuperSlashRoutine(evadeAttackSlashTime, false, true));
                }
            }
        }

        protected override void _OnAttackPhaseChanged(int phase)
        {
            base._OnAttackPhaseChanged(phase);
        }

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            _evadeBeh = _avatar.GetBehaviour(typeof(HeroBehaviour_EvadeUnderground)) as HeroBehaviour_EvadeUnderground;
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            // Keeps the base rules and adds evade conditions: a normal attack needs the evade to
            // be stopped, and a heavy attack needs it stopped or allowing attacks.
            if ((WeaponAction)actionId == HeroWeapon.WeaponAction.Attack)
                return base.CanBeInterruptedBy(actionId) && !_evadeBeh.IsPlaying;
            else if ((WeaponAction)actionId == HeroWeapon.WeaponAction.HeavyAttack)
                return base.CanBeInterruptedBy(actionId) && (!_evadeBeh.IsPlaying || _evadeBeh.CanAttackWhileEvading );

            return base.CanBeInterruptedBy(actionId);
        }

        public override void PlayAction(int actionId)
        {
            switch ((WeaponAction)actionId)
            {
                case WeaponAction.RageAttack_1:
                case WeaponAction.RageAttack_2:
                case WeaponAction.RageAttack_3:

                    // Stops the underground evade before any rage attack starts.
                    _evadeBeh.Stop();
                    base.PlayAction(actionId);
                    break;

                case WeaponAction.HeavyAttack:

                    //Check if raging
                    if (IsActionPlaying((int)WeaponAction.RageAttack_1) || IsActionPlaying((int)WeaponAction.RageAttack_2))
                    {
                        return;
                    }

                    // Clears any running attack first; StopAction returns early for actions that
                    // are not playing.
                    StopAction((int)WeaponAction.Attack);
                    StopAction((int)WeaponAction.HeavyAttack);

                    _heavyAttack = true;

                    // A heavy attack started during the evade becomes the underground slash.
                    if(_evadeBeh.IsPlaying)
                    {
                        _evadeBeh.Stop();
                        _attackRoutine = StartCoroutine(UndergroundSlashRoutine());
                    }
                    else
                    {
                        _attackRoutine = StartCoroutine(_HeavyAttackRoutine());
                    }

                    break;

                default:
                    base.PlayAction(actionId);
                    break;
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);
        }

        protected override IEnumerator _HeavyAttackRoutine()
        {
            // Unlike the base routine, this also sets the HeavyAttack animation flag.
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.HeavyAttack, BoolEventData.c_True);
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroWeaponEffect.ActionId.HeavyAttack));

            yield return new WaitUntil(() => _localAttackPhase != 0);
            yield return new WaitUntil(() => _localAttackPhase == 0);

            StopAction((int)HeroWeapon.WeaponAction.HeavyAttack);
        }

        private IEnumerator UndergroundSlashRoutine()
        {
            //Prewarm
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.HeavyAttack, BoolEventData.c_True);

            if (_avatar.IsLocalPlayer)
            {
                // Only the local player selects the underground combo step.
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create((int)HeroWeaponEffect.ActionId.UGHeavyAttack));
            }

            yield return new WaitUntil(() => _localAttackPhase != 0);

            if (_avatar.IsLocalPlayer)
            {
                WeaponFlash = true;
                EvadeRoot = true;
                MovementRoot = true;

                float time = 0;
                float thrust = 0;

                // Follows the current facing on each fixed step and samples evadeDashRoutine by
                // elapsed time; remote clients only wait for the phase to end.
                while (_localAttackPhase != 0)
                {
                    var attackDirection = transform.forward;
                    thrust = evadeDashRoutine.Evaluate(time);
                    _controller.MoveVelocity(attackDirection * thrust);
                    _controller.MyRigidbody.MoveRotation(Quaternion.LookRotation(attackDirection, Vector3.up));

                    yield return new WaitForFixedUpdate();

                    time += Time.fixedDeltaTime;
                }
            }
            else
            {
                yield return new WaitUntil(() => _localAttackPhase == 0);
            }

            StopAction((int)HeroWeapon.WeaponAction.HeavyAttack);
        }

        protected override IEnumerator _ForwardHeavyAttackRoutine()
        {
            // Unlike the base dash, this runs until phase 0 rather than only during phase 3,
            // follows the current facing and skips the movement-flag check. _OnAttackPhaseChanged
            // clears these roots at the next phase change while the loop continues.
            WeaponFlash = true;
            EvadeRoot = true;
            MovementRoot = true;

            float time = 0;
            float thrust = 0;

            while (_localAttackPhase != 0)
            {
                var attackDirection = transform.forward;
                thrust = heavyAttackForwardThrust.Evaluate(time);
                _controller.MoveVelocity(attackDirection * thrust);

                yield return new WaitForFixedUpdate();

                time += Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Same command flow as SlashRoutine, except that a heavy slash uses the HeavyDodgeAttack
        /// damage mode.
        /// </summary>
        protected IEnumerator SuperSlashRoutine(float slashTime, bool atlternateWeapon = false, bool heavyAttack = false)
        {
            _slashEventData.commandId = atlternateWeapon ? (ushort)HeroWeaponEffect_Melee.Event.StartAttackAlt : (ushort)HeroWeaponEffect_Melee.Event.StartAttack;
            _slashEventData.ids[0] = heavyAttack ? (ushort)HeroWeaponEffect.DamageMode.HeavyDodgeAttack : (ushort)HeroWeaponEffect.DamageMode.MediumAttack;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, _slashEventData);
            
            yield return new WaitForSeconds(slashTime);

            _commandIdEventData.commandId = atlternateWeapon ? (ushort)HeroWeaponEffect_Melee.Event.EndAttackAlt : (ushort)HeroWeaponEffect_Melee.Event.EndAttack;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
        }
    }
}
