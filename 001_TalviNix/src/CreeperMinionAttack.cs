/*
 * Runs the creeper's attacks: ordinary melee hits and passing time both add rage, and when
 * CreeperMinion reaches full rage it calls InitiateFireAttack. The fire attack is a coroutine that
 * swaps the melee trigger for the fire trigger, waits for the animation signal relayed through
 * OnAnimFireStart, burns for fireAttackTime and then recovers. _fireAttacking and _fireAnim
 * together steer Run: the minion stands and turns during the attack, stays idle during recovery,
 * and fights normally otherwise. StopFireAttack, used when a stun starts, and _OnDeath cut the
 * sequence short.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    public class CreeperMinionAttack : MeleeMinionAttack
    {
        public DamageTrigger fireDamageTrigger;

        private CreeperMinion   _creeperMinion;

        // fire
        private Coroutine       _fireAttackRoutine;
        protected bool          _fireAttacking = false;

        protected bool          _dead = false;
        protected bool          _fireAnim = false;

        private float _lastRageGainTime = 0;

        public override void Initialize()
        {
            base.Initialize();

            _creeperMinion = _minion as CreeperMinion;

            // Landing melee hits feeds rage; the handler is unsubscribed in _OnDeath.
            attackDmgTrigger.DamageEvent += AttackDmgTrigger_DamageEvent;

            if (fireDamageTrigger)
            {
                fireDamageTrigger.gameObject.SetActive(false);
            }

            _lastRageGainTime = Time.time;
        }

        public override void Clear()
        {
            base.Clear();

            Destroy(attackDmgTrigger.gameObject);
            Destroy(proximityTrigger.gameObject);

            if (fireDamageTrigger)
            {
                Destroy(fireDamageTrigger.gameObject);
            }

            Destroy(this);
        }

        protected override void _OnDeath()
        {
            base._OnDeath();

            attackDmgTrigger.DamageEvent -= AttackDmgTrigger_DamageEvent;

            if (_fireAttackRoutine != null)
            {
                StopCoroutine(_fireAttackRoutine);
                _fireAttackRoutine = null;
            }

            _dead = true;
            _fireAttacking = false;
            attackDmgTrigger.enabled = false;

            if (fireDamageTrigger)
            {
                fireDamageTrigger.gameObject.SetActive(false);
            }
        }

        private bool AttackDmgTrigger_DamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
        {
            // Any positive hit on a receiver adds rageGeneration; the trigger is told false either
            // way.
            if (damage > 0 && damageReceiver != null)
            {
                _creeperMinion.CreeperRage += _creeperMinion.CreeperParams.rageGeneration;
                return false;
            }
            return false;
        }

        public void OnAnimFireStart()
        {
            _fireAnim = true;
        }

        public override void Run()
        {
            if (_dead)
            {
                return;
            }
            
            if (_fireAttacking)
            {
                // The agent is disabled while stunned, so it is only stopped when enabled.
                if (_minion.NavAgent.enabled)
                {
                    _minion.NavAgent.isStopped = true;
                }

                // Holding the timer at the current time keeps passive rage from piling up during
                // the attack.
                _lastRageGainTime = Time.time;

                if(! _fireAnim)
                {
                    return;
                }
                
                // Turns only in the horizontal plane, at most fireAttackAngularSpeed degrees per
                // second.
                if(_followedTarget != null)
                {
                    Quaternion towards = Quaternion.LookRotation(((_followedTarget.gameObject.transform.position - _minion.transform.position).WithY(0)));
                    _minion.transform.rotation = Quaternion.RotateTowards(_minion.transform.rotation, towards, (Params as CreeperMinionParameters).fireAttackAngularSpeed * Time.deltaTime);
                }
            }
            else
            {
                // _fireAnim still being set with no attack running means the recovery wait, so the
                // minion stays put.
                if (_fireAnim)
                {
                    return;
                }

                // Passive rage: once more than rageGainRate seconds have passed, rageGainPerTick
                // is added. With a rate of 2, a tick lands on the first frame after 2 s.
                if (Time.time - _lastRageGainTime > (Params as CreeperMinionParameters).rageGainRate)
                {
                    _creeperMinion.CreeperRage += _creeperMinion.CreeperParams.rageGainPerTick;
                    _lastRageGainTime = Time.time;
                }

                base.Run();
            }
        }

        public void InitiateFireAttack()
        {
            // Restarts the coroutine rather than running a second one beside it.
            if (_fireAttackRoutine != null)
            {
                StopCoroutine(_fireAttackRoutine);
            }

            _fireAttackRoutine = StartCoroutine(_FireAttackRoutine());
        }

        public virtual void StopFireAttack()
        {
            if (_fireAttackRoutine != null)
            {
                StopCoroutine(_fireAttackRoutine);
            }

            _fireAnim = false;

            _fireAttacking = false;
            if (fireDamageTrigger)
            {
                fireDamageTrigger.gameObject.SetActive(false);
            }
            // Restores melee and broadcasts that the fire has stopped.
            attackDmgTrigger.enabled = true;
            (_minion as CreeperMinion).SyncFireAttackState(false);
        }

        protected virtual IEnumerator _FireAttackRoutine()
        {
            CreeperMinion cr = _minion as CreeperMinion;
            if (fireDamageTrigger)
            {
                // Damage is truncated to int: 12.5 per tick with a 1.5 multiplier gives 18.
                fireDamageTrigger.damage = (int)(cr.CreeperParams.fireDamagePerTick * _minion.AttackDamageMultiplier);
                fireDamageTrigger.rate = (int)cr.CreeperParams.fireDamageRate;
            }
            attackDmgTrigger.enabled = false;
            _fireAnim = false;
 			
            cr.SyncFireAttackState(true);
            _fireAttacking = true;

            // Set by OnAnimFireStart, which is fed from CreeperMinion's animation callback.
            yield return new WaitUntil(() => _fireAnim);
            if (fireDamageTrigger)
            {
                fireDamageTrigger.gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(cr.CreeperParams.fireAttackTime);

            // The attack ends here, but the fire trigger stays active and _fireAnim stays set
            // through the recovery wait, during which Run keeps the minion idle.
            cr.SyncFireAttackState(false);
            _fireAttacking = false;

            yield return new WaitForSeconds(cr.CreeperParams.fireAttackRecover);

            _fireAnim = false;
            if (fireDamageTrigger)
            {
                fireDamageTrigger.gameObject.SetActive(false);
            }
            attackDmgTrigger.enabled = true;
        }
    }
}
