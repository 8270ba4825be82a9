/*
 * Mushroom minion attack that ends in an explosion. Run is polled each tick and moves the minion
 * through several gates: a start-up hold, a freeze while dead or exploding, an optional lifetime
 * that forces an explosion, and otherwise an active state. While active it wanders near its spawn
 * point, or chases or flees OverrideTransform. Proximity contact or a base attack starts _Explode,
 * which waits for the active state and the attack duration, spawns a damage object for one physics
 * step, then marks the minion dead. Setting OverrideTransform also restarts a countdown that later
 * clears it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class MinionExplodeShroom : MinionAttack
    {
        public DamageReceiver damageReceiver;
        public GameObject damagePrefab;

        public LayerMask playerLayerMask;
        public TriggerRelay triggerRelay;

        /// <summary>
        /// Seconds after OverrideTransform is set before it is cleared again; zero or less keeps
        /// the target until it is set otherwise.
        /// </summary>
        public float forgetTargetAfterSeconds;

        /// <summary>
        /// When false, Run sends the minion to a point 10 units straight away from the target
        /// instead of toward it.
        /// </summary>
        public bool whenHitMoveTowardsEnemy = true;

        Vector3 _startingPosition;
        Vector3 _nextMovePosition;

        ShroomMinionParameters _config;
        float _lastSetPositionTime;
        float _nextSetPositionTime;
        float _startTime;
        bool _attackReady;
        /// <summary>
        /// True for the whole explosion coroutine; it blocks a second explosion and makes Run hold
        /// the minion still.
        /// </summary>
        bool _exploding;

        Coroutine _forgetTargetRoutine;

        public Transform OverrideTransform
        {
            get => _ovrTransf;
            set
            {
                // Shifting _startTime back by waitTime minus staggerTime makes Run's hold end
                // staggerTime seconds from now (waitTime 3, staggerTime 0.5 gives 0.5 s); it also
                // moves the aliveTime deadline earlier by the same amount.
                _ovrTransf = value;
                // force attack again if set manually
                _startTime = Time.time - _config.waitTime + _config.staggerTime;
                // start recount to forget target
                if (forgetTargetAfterSeconds > 0)
                {
                    // Any running countdown is cancelled so forgetting is timed from this latest
                    // assignment.
                    if (_forgetTargetRoutine != null)
                    {
                        StopCoroutine(_forgetTargetRoutine);
                    }

                    _forgetTargetRoutine = StartCoroutine(_ForgetTargetRoutine());
                }
            }
        }

        Transform _ovrTransf;

        // Actor interface
        public override void Initialize()
        {
            base.Initialize();

            if (triggerRelay)
            {
                triggerRelay.OnTriggerEnterCallback += _ProximityTriggerEnter;
            }

            _config            = _minion.Parameters as ShroomMinionParameters;
            _startingPosition  = transform.position;
            _lastSetPositionTime = 0;
            _nextSetPositionTime = 0;
            // Marks the start of the waitTime hold; if Time.time is 0 here, Run's _startTime > 0
            // check skips the hold.
            _startTime = Time.time;

            // Damage stays off until Run reaches the active state.
            damageReceiver.enabled = false;
        }

        protected override void _OnAttack(Transform target)
        {
            base._OnAttack(target);

            // Skipped once the finish phase is set or while an _Explode coroutine is already
            // running.
            if (_minion.AttackPhase != c_FinishAttack && !_exploding)
            {
                StartCoroutine(_Explode(_minion.Parameters.attackDuration));
            }
        }

        protected virtual void _ProximityTriggerEnter(Collider other)
        {
            // Contact is ignored during the hold, where AttackPhase is c_NoAttack, and while there
            // is no override target.
            if (_minion.AttackPhase == c_NoAttack || OverrideTransform == null)
            {
                return;
            }

            // Only colliders on the player mask that also resolve to a player collision start the
            // attack.
            if (PhysicsUtils.CheckColliderAgainstMask(other, playerLayerMask) &&
              PhysicsUtils.IsPlayerCollision(other, out PlayerCollision playerCollision))
            {
                _OnAttack(other.transform);
            }
        }

        void _SetMovePosition()
        {
            // The new point lies up to spreadDistance from the spawn position in a random
            // horizontal direction, so wandering stays around where the minion started.
            float randDist = UnityEngine.Random.Range(0f, _config.spreadDistance);
            float randRot = UnityEngine.Random.Range(0, 360);

            _nextMovePosition = _startingPosition + Quaternion.Euler(0, randRot, 0) * transform.forward * randDist;
            _minion.NavAgent.SetDestination(_nextMovePosition);
            _minion.NavAgent.stoppingDistance = _minion.Parameters.attackDistance;
            _lastSetPositionTime = Time.time;
            // Both bounds are minRepositionTime, so each wait before the next reposition equals
            // that value.
            _nextSetPositionTime = UnityEngine.Random.Range(_config.minRepositionTime, _config.minRepositionTime);
        }

        public override void Run()
        {
            base.Run();

            // Hold phase: the minion is stopped, undamageable and reports no attack; for example,
            // waitTime 2 with _startTime 10 holds until t = 12.
            if (_startTime > 0 &&
                _startTime + _config.waitTime > Time.time)
            {
                _attackReady = false;
                damageReceiver.enabled = false;
                _minion.MovementState = false;
                _minion.AttackPhase = c_NoAttack;
                _minion.NavAgent.isStopped = true;
                return;
            }

            // AttackPhase is left untouched here so a finish phase set by _Explode survives.
            if (_minion.State == Actor.States.Dead || _exploding)
            {
                _attackReady = false;
                damageReceiver.enabled = false;
                _minion.MovementState = false;
                _minion.NavAgent.isStopped = true;
                return;
            }

            // Lifetime expiry forces an explosion that skips the waits; the phase check and the
            // _exploding branch above keep it from starting twice.
            if (_config.aliveTime > 0 &&
                _startTime + _config.aliveTime < Time.time)
            {
                if (_minion.AttackPhase != c_FinishAttack) StartCoroutine(_Explode(_minion.Parameters.attackDuration, true));
                return;
            }

            // From here the minion is active; setting _attackReady releases a waiting _Explode.
            _minion.AttackPhase        = c_StartAttack;

            if (_minion.NavAgent.enabled)
            {
                _minion.NavAgent.isStopped = false;
            }

            _attackReady               = true;

            damageReceiver.enabled     = true;
            _minion.MovementState      = true;

            if (OverrideTransform == null)
            {
                // randomly move around (When actulaly needed only,
                // most of the time we don't move at all)
                if (Time.time - _lastSetPositionTime > _nextSetPositionTime)
                {
                    // After a new destination is chosen, the next reposition comes once
                    // _nextSetPositionTime seconds have passed.
                    _SetMovePosition();
                    return;
                }
            }
            else
            {
                // go after player
                _minion.NavAgent.SetDestination(whenHitMoveTowardsEnemy ? OverrideTransform.position : (transform.position - OverrideTransform.position).normalized * 10 + transform.position);
            }
        }

        public void HurryUp()
        {
        }

        protected override void _OnDeath()
        {
            base._OnDeath();

            if (triggerRelay)
            {
                triggerRelay.OnTriggerEnterCallback -= _ProximityTriggerEnter;
            }

            // Stopping all coroutines also cancels a pending explosion and the forget countdown.
            StopAllCoroutines();
        }

        IEnumerator _ForgetTargetRoutine()
        {
            if (forgetTargetAfterSeconds > 0)
            {
                yield return new WaitForSeconds(forgetTargetAfterSeconds);
            }
            else
            {
                yield break;
            }

            // The backing field is cleared directly, bypassing the setter, so forgetting does not
            // restart the countdown or shift _startTime.
            _ovrTransf = null;
        }

        IEnumerator _Explode(float time, bool forced = false)
        {
            // Set before any yield so _OnAttack and Run see the explosion at once.
            _exploding = true;

            if (!forced)
            {
                // startTime is taken before waiting for _attackReady, so time spent waiting for
                // readiness counts toward the attack duration.
                float startTime = Time.time;

                // wait untill swelling phase begins
                yield return new WaitUntil(
                  () => _attackReady
                );

                // wait duration of phase or until phase is interrupted by level/player death
                yield return new WaitWhile(
                  () => _attacking && (Time.time - startTime) < time
                );
            }

            // boom only when previous condition succeded (both timewait ended, hasn't died, level not ended)
            if (_attacking || forced)
            {
                // The finish phase prevents further explosions from _OnAttack and the lifetime
                // check.
                _minion.AttackPhase = c_FinishAttack;

                if (damagePrefab)
                {
                    // The damage object is parented to the shroom, lives until the next fixed
                    // update, then is destroyed.
                    GameObject damageObject = Instantiate(damagePrefab, transform);

                    DamageTrigger trigger = damageObject.GetComponent<DamageTrigger>();
                    // Owner and values are filled only when both the trigger and
                    // BossPlayer.instance exist; damage and rage are truncated to int.
                    if (trigger && BossPlayer.instance)
                    {
                        trigger.Owner      = BossPlayer.instance.Id;
                        trigger.damageType = DamageType.Minion;
                        trigger.damage     = (int)_minion.Parameters.damage;
                        trigger.rage       = (int)_minion.Parameters.rageGeneration;
                    }

                    yield return new WaitForFixedUpdate();

                    Destroy(damageObject);
                }

                // _exploding stays true after this, so Run keeps the dead minion frozen.
                _minion.State = Actor.States.Dead;
                yield break;
            }

            // Reached only when _attacking dropped before the wait ended; clearing the flag lets a
            // later attack explode again.
            _exploding = false;
        }
    }
}
