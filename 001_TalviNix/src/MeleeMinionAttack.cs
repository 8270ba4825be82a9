/*
 * Drives a melee minion. Each Run call either attacks a target that has stayed in the proximity
 * trigger long enough, or picks a target from the primary and then the secondary TargetManager
 * collection and walks toward it. The proximity callbacks keep _proximityTargets, which maps each
 * target to the time it was last seen entering. During a swing the minion turns toward the target
 * with the proximity trigger off. Afterwards the trigger comes back on and entries not seen again
 * are dropped. Hit opens the damage trigger for a short window, and Stop closes it and resets the
 * attack state.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    /// <summary>
    /// MinionAttack.Awake fetches the BaseMinion. The minion's Parameters must be a
    /// MeleeMinionParameters asset, because Params casts it to that type.
    /// </summary>
    [RequireComponent(typeof(BaseMinion))]
    public class MeleeMinionAttack : MinionAttack {

        /// <summary>
        /// This damage dealer stays disabled except during the Hit window. Start sets its owner,
        /// team and shield-breaking flag, and its damage is recomputed before every hit.
        /// </summary>
        public DamageTrigger attackDmgTrigger;
        [Header("Attack Params")]
        public float attackDmgTriggerDuration = 0.3f;
        public Collider attackCollider;

        /// <summary>
        /// These flags choose the collection searched first for a target to follow.
        /// </summary>
        [Header("Detection")]
        [EnumFlags]
        public TargetAffiliation primaryTargetAffiliation;
        /// <summary>
        /// The collection for these flags is searched only when the primary search leaves
        /// _followedTarget null.
        /// </summary>
        [EnumFlags]
        public TargetAffiliation secondaryTargetAffiliation;
        /// <summary>
        /// Both proximity callbacks ignore colliders outside this mask.
        /// </summary>
        public LayerMask playerLayerMask;
        /// <summary>
        /// Its enter and exit events feed _proximityTargets. It is switched off during an attack
        /// swing and on again afterwards to rebuild that set.
        /// </summary>
        public TriggerRelay proximityTrigger;

        private MeleeMinionParameters _params;
        /// <summary>
        /// Cached on first read by casting _minion.Parameters. A parameters asset of any other type
        /// throws InvalidCastException here.
        /// </summary>
        protected MeleeMinionParameters Params {
            get {
                if (_params == null)
                {
                    _params = (MeleeMinionParameters)_minion.Parameters;
                }
                return _params;
            }
        }
        
        // Attack Targeting Variables
        protected Dictionary<AttackTarget, float> _proximityTargets = new Dictionary<AttackTarget, float>();
        /// <summary>
        /// Holds the targets whose enter events arrive while _attackProximityRefresh is set. After
        /// a swing, any entry of _proximityTargets that is missing here is removed.
        /// </summary>
        protected HashSet<AttackTarget> _proximityTargetsRefresh = new HashSet<AttackTarget>();
        protected Coroutine _attackHitRoutine;
        protected TargetManager.AttackTargetsCollection targetsCollectionPri;
        protected TargetManager.AttackTargetsCollection targetsCollectionSec;
        /// <summary>
        /// The current walk target. It is kept between Run calls until the shield rule excludes it,
        /// a NavMesh raycast toward it is blocked, or refreshTargetAfter seconds pass.
        /// </summary>
        protected AttackTarget _followedTarget;
        /// <summary>
        /// Written only as the out result of NavMesh raycasts; the code reads only the returned
        /// bool.
        /// </summary>
        protected NavMeshHit _hitData;
        /// <summary>
        /// Time of the last forced reset of _followedTarget.
        /// </summary>
        protected float _lastRefreshTime;

        /// <summary>
        /// True when BossArmy matches the combined primary and secondary flags, as judged by
        /// TargetManager.CheckAffliationMatch.
        /// </summary>
        public bool TargetBosses {
            get {
                return TargetManager.CheckAffliationMatch(TargetAffiliation.BossArmy, primaryTargetAffiliation | secondaryTargetAffiliation);
            }
        }

        public bool TargetHeroes {
            get {
                return TargetManager.CheckAffliationMatch(TargetAffiliation.HeroArmy, primaryTargetAffiliation | secondaryTargetAffiliation);
            }
        }
        
        // Anim Event Variables
        private bool _attackProximityRefresh;

        #region Unity Methods

        protected override void Start()
        {
            base.Start();
            
            // Both damage pieces start disabled so nothing is hurt before the first Hit.
            attackDmgTrigger.enabled = false;
            attackCollider.enabled = false;

            // init trigger data
            attackDmgTrigger.Owner = _minion.Id;
            attackDmgTrigger.TeamId = _minion.AttackTarget.GetTeamId();
            // This value lacks AttackDamageMultiplier; _AttackHitRoutine overwrites it before each
            // hit window opens.
            attackDmgTrigger.damage = (int)_minion.Parameters.damage;
            attackDmgTrigger.breakShield = Params.breakShields;
            
            // init prox trigger callbacks
            proximityTrigger.OnTriggerEnterCallback += OnProximityTriggerEnter;
            proximityTrigger.OnTriggerExitCallback += OnProximityTriggerExit;
            
            // watch for player disable
            foreach (AvatarState player in AvatarState.Instances) {
                // Only the AvatarState instances that exist at Start are watched for collider
                // changes.
                player.PlayerCollision.OnCollidersStateChanged += OnPlayerCollidersStateChanged;
            }
            
            // Starts the clock that Run compares with refreshTargetAfter.
            _lastRefreshTime = Time.time;
        }
        
        public override void Clear()
        {
            base.Clear();

            // Destroy takes effect at the end of the frame. After that, the Unity null checks in
            // _AttackHitRoutine, OnDisable and Stop see these fields as null.
            if (attackDmgTrigger) {
                Destroy(attackDmgTrigger);
            }
            if (attackCollider) {
                Destroy(attackCollider);
            }
        }

        public override void Initialize() {
            base.Initialize();
            
            // Run passes both collections to _TargetFinding, so Initialize must run before the
            // first Run.
            targetsCollectionPri = GameManagers.Targeting.GetTargetCollection(primaryTargetAffiliation);
            targetsCollectionSec = GameManagers.Targeting.GetTargetCollection(secondaryTargetAffiliation);
        }

        private void OnDestroy() {
            // clear callbacks
            foreach (var player in AvatarState.Instances) {
                player.PlayerCollision.OnCollidersStateChanged -= OnPlayerCollidersStateChanged;
            }
        }

        private void OnDisable()
        {
            _attacking = false;
            if (_minion.NavAgent) {
                _minion.NavAgent.enabled = false;
            }
            // Stopping the coroutines can cut a swing or a hit window short. The lines below undo
            // what those routines would have restored: the proximity trigger turned off during a
            // swing, and the damage pieces turned on during a hit.
            StopAllCoroutines();
            _attackProximityRefresh = false;
            if (proximityTrigger != null) {
                proximityTrigger.gameObject.SetActive(true);
            }
            if (attackDmgTrigger != null) {
                attackDmgTrigger.enabled = false;
                attackCollider.enabled = false;
            }
        }
        
        /// <summary>
        /// A collider counts only if it is in playerLayerMask and IsMinionTargetCollision gives a
        /// state for the minion's team id. That state is the key in _proximityTargets.
        /// </summary>
        protected virtual void OnProximityTriggerEnter(Collider other)
        {
            // only track valid targets...dead players don't count
            if (PhysicsUtils.CheckColliderAgainstMask(other, playerLayerMask)
                && PhysicsUtils.IsMinionTargetCollision(other, out var state, _minion.AttackTarget.GetTeamId())) {
                // During a post-attack refresh, a known target keeps its stored time, so a target
                // that stays in range keeps its waiting time. Outside a refresh, re-entering
                // restarts the attackWaitTime clock.
                if (_attackProximityRefresh) {
                    _proximityTargetsRefresh.Add(state);
                    if (!_proximityTargets.ContainsKey(state))
                    {
                        _proximityTargets.Add(state, Time.time);
                    }
                } else {
                    if (!_proximityTargets.ContainsKey(state))
                    {
                        _proximityTargets.Add(state, Time.time);
                    }
                    else
                    {
                        _proximityTargets[state] = Time.time;
                    }
                }
            }
        }
        
        protected virtual void OnProximityTriggerExit(Collider other)
        {
            if (PhysicsUtils.CheckColliderAgainstMask(other, playerLayerMask)
                && PhysicsUtils.IsMinionTargetCollision(other, out var state, _minion.AttackTarget.GetTeamId())) {
                // While refreshing, only the refresh set changes. The main dictionary is pruned
                // after the swing instead.
                if (_attackProximityRefresh) {
                    _proximityTargetsRefresh.Remove(state);
                } else if (_proximityTargets.ContainsKey(state)) {
                    _proximityTargets.Remove(state);
                }
            }
        }

        /// <summary>
        /// Drops the player's target when its colliders switch off, so Run cannot start an attack
        /// on it. Dictionary.Remove ignores a key that is not present.
        /// </summary>
        protected virtual void OnPlayerCollidersStateChanged(PlayerCollision playerCol) {
            if (!playerCol.CollidersActive) {
                _proximityTargets.Remove(playerCol.owner.AttackTarget);
            }
        }

        #endregion
        
        #region Targeting and Attack Methods

        /// <summary>
        /// starts _AttackHitRoutine, restarting it if it is already running
        /// </summary>
        public override void Hit()
        {
            // Restarting gives a fresh full window. With a 0.3 s duration, Hit at 1.0 s and again
            // at 1.2 s keeps the trigger on until 1.5 s, because the stopped routine never
            // disables it.
            if (_attackHitRoutine != null) {
                StopCoroutine(_attackHitRoutine);
            }
            
            _attackHitRoutine = StartCoroutine(_AttackHitRoutine());
        }

        /// <summary>
        /// called during an attack animation by the event AttackHit()
        /// enables the damage trigger and collider for attackDmgTriggerDuration seconds
        /// </summary>
        /// <returns></returns>
        private IEnumerator _AttackHitRoutine() {
            if (attackDmgTrigger == null) {
                yield break;
            }
            // Uses the current AttackDamageMultiplier and truncates toward zero: damage 7 with
            // multiplier 1.5 gives 10.
            attackDmgTrigger.damage = (int)(_minion.Parameters.damage * _minion.AttackDamageMultiplier);
            attackDmgTrigger.enabled = true;
            attackCollider.enabled = true;
            yield return new WaitForSeconds(attackDmgTriggerDuration);

            // Checked again because Clear may destroy the trigger during the wait.
            if (attackDmgTrigger == null) {
                yield break;
            }
            attackDmgTrigger.enabled = false;
            attackCollider.enabled = false;
        }

        /// <summary>
        /// called on Update by Minion.cs
        /// decides when to begin an attack or follow a target.
        /// 
        /// if the closest target is within attack proximity for a determined time then call _OnAttack
        /// otherwise follow the closest available target
        /// </summary>
        public override void Run()
        {
            // dont initiate another attack while attacking
            // dont track targets while disabled
            if (_attacking || !_minion.NavAgent.enabled)
            {
                return;
            }

            // Removes at most one invalid entry per call and returns at once, so the foreach is
            // left right after the dictionary changes. Any further stale entries are removed on
            // later frames. A negative stored time also counts as invalid.
            foreach (var target in _proximityTargets)
            {
                if (target.Key == null || target.Value < 0f)
                {
                    _proximityTargets.Remove(target.Key);
                    return;
                }
            }
            
            // try to find a close enough target
            foreach (var target in _proximityTargets)
            {
                // A target qualifies once it has stayed longer than attackWaitTime. For example,
                // entered at 10.0 with a wait of 0.2, the first Run after 10.2 can attack. It must
                // also be viable, allowed by the shield rule, and have no NavMesh obstruction on
                // the line toward it. Dictionary order decides between several qualifying targets.
                if (Time.time - target.Value > Params.attackWaitTime && target.Key.IsViable() &&
                    (!target.Key.IsShielded() || (target.Key.IsShielded() && Params.targetShieldedVikings))
                    && !_minion.NavAgent.Raycast(target.Key.gameObject.transform.position, out _hitData))
                {
                    _OnAttack(target.Key.gameObject.transform);
                    return;
                }
            }
            
            /*
             * if no proximity targets
             * attack at the closest target in range-only if it has been proven as a path
             * a target with a path of status ~partial~ is followed as far as the path goes
             */
            
            if (Time.time - _lastRefreshTime > Params.refreshTargetAfter) {
                // Clearing the target every refreshTargetAfter seconds (5 by default) makes the
                // searches below run again, so a nearer target can replace it.
                _followedTarget = null;
                _lastRefreshTime = Time.time;
            }
            
            if (_followedTarget != null) {
                // A followed target that the shield rule now excludes, or that has lost a clear
                // NavMesh line, is dropped and searched for again in this same call.
                var disabled = _followedTarget.IsShielded() && !Params.targetShieldedVikings;
                if (disabled || _minion.NavAgent.Raycast(_followedTarget.gameObject.transform.position, out _hitData)) {
                    _followedTarget = null;
                }
            }
            
            // Search order: closest unobstructed target in primary, then in secondary, then any
            // path-reachable target in primary, then in secondary. Each step runs only if the
            // earlier ones left _followedTarget null.
            if (_followedTarget == null)
            {
                _TargetFinding(false, targetsCollectionPri);
                if (_followedTarget == null) {
                    _TargetFinding(false, targetsCollectionSec);
                }
            }

            if (_followedTarget == null) {
                _TargetFinding(true, targetsCollectionPri);
                if (_followedTarget == null) {
                    _TargetFinding(true, targetsCollectionSec);
                }
            }

            // Also called with null, so the agent halts when nothing was found.
            _FollowTarget(_followedTarget);
        }

        /// <summary>
        /// called during attack if a target is found.
        /// begins an attack animation calling _AttackAnimationRoutine
        /// </summary>
        protected override void _OnAttack(Transform target) {
            // Ignores a null target and any call made while a swing is running. base._OnAttack
            // sets _attacking and the start phase.
            if (target == null) {
                return;
            }
            if (_attacking) {
                return;
            }
            base._OnAttack(target);
            
            StartCoroutine(_AttackAnimationRoutine(target));
        }

        private IEnumerator _AttackAnimationRoutine(Transform target) {
            // The set is emptied and the trigger switched off so that, once the trigger is back on
            // after the swing, enter callbacks refill the set with whoever is still in range.
            _proximityTargetsRefresh.Clear();

            _attackProximityRefresh = true;
            proximityTrigger.gameObject.SetActive(false);
            // The agent stops, and the loop below takes over rotation.
            _minion.NavAgent.updateRotation = false;
            _minion.NavAgent.isStopped = true;

            // Swing length is attackDuration divided by AttackSpeedMultiplier: 1.2 s at multiplier
            // 1.5 lasts 0.8 s.
            var time = 0f;
            // divide attack duration by multiplier based on difficulty
            var attkTime = _minion.Parameters.attackDuration / _minion.AttackSpeedMultiplier;
            while (time < attkTime) {
                // If the target is destroyed mid-swing, movement and the proximity trigger are
                // restored here, because the cleanup after the loop will not run.
                // _proximityTargets is not pruned in this case.
                if (target == null) {
                    _minion.NavAgent.updateRotation = true;
                    _minion.NavAgent.isStopped = false;
                    
                    proximityTrigger.gameObject.SetActive(true);
                    
                    // cancel this attack if a target disappears
                    Stop();
                    yield break;
                }

                var delta = (target.position - _minion.transform.position).WithY(0f);
                // A zero flat offset gives LookRotation no direction, so turning is skipped when
                // the target is straight above or below. The turn rate is attackAngularSpeed
                // degrees per second: 30 over a 0.8 s swing is at most 24 degrees.
                if (delta != Vector3.zero) {
                    var rot = Quaternion.LookRotation(delta);
                    _minion.transform.rotation = Quaternion.RotateTowards(_minion.transform.rotation, rot,
                        Params.attackAngularSpeed * Time.deltaTime);
                }

                time += Time.deltaTime;
                yield return null;
            }
            
            proximityTrigger.gameObject.SetActive(true);
            
            // Waits one frame and then for the end of the frame, so the re-enabled trigger can
            // deliver enter callbacks into the refresh set before pruning.
            yield return null;
            yield return new WaitForEndOfFrame();

            // Iterates a copy of the keys, because removing from a Dictionary while enumerating
            // its Keys throws.
            foreach (var target2 in new List<AttackTarget>(_proximityTargets.Keys)) {
                if (!_proximityTargetsRefresh.Contains(target2)) {
                    _proximityTargets.Remove(target2);
                }
            }
            
            _minion.NavAgent.updateRotation = true;
            _minion.NavAgent.isStopped = false;

            // Stop clears _attackProximityRefresh and the attack phase, so a later Run can start a
            // new attack.
            Stop();
        }

        /// <summary>
        /// without partial paths: picks the closest target that is not blocked on the navmesh.
        /// with partial paths: picks the first target a path can be calculated to.
        /// </summary>
        /// <param name="allowPartialPaths"></param>
        /// <param name="targetsCollection"></param>
        protected virtual void _TargetFinding(bool allowPartialPaths, TargetManager.AttackTargetsCollection targetsCollection)
        {
            // Compares squared distances. Starting at float.MaxValue lets the first qualifying
            // target win until a closer one appears. This method only sets _followedTarget and
            // never clears it, so callers test it for null afterwards.
            float originalDistance = float.MaxValue;

            if (!allowPartialPaths)
            {
                // hone in on targets (does not try to attack):
                // iterate through all game targets and find the closest one
                // that is not blocked on the navmesh

                for (int i = 0; i < targetsCollection.Count; i++)
                {
                    var target = targetsCollection[i];

                    if (target == null)
                    {
                        continue;
                    }

                    // Skips the minion's own target entry, and skips shielded targets unless
                    // targetShieldedVikings is set.
                    if (target.Equals(_minion.AttackTarget) || target.IsShielded() && !Params.targetShieldedVikings) {
                        continue;
                    }
                    
                    // SAFEGUARD vs enemies
                    if (target.GetTeamId() != _minion.AttackTarget.GetTeamId() && target.IsViable() &&
                        !_minion.NavAgent.Raycast(target.gameObject.transform.position, out _hitData))
                    {
                        var newDistance = VectorMath.V3DeltaSqrMagnitude(target.gameObject.transform.position, _minion.transform.position);

                        if (newDistance < originalDistance)
                        {
                            originalDistance = newDistance;
                            _followedTarget = target;
                        }
                    }
                    
                }
            }

            else if (allowPartialPaths)
            {
                // already found closest target, try to find any target
                var path = new NavMeshPath();
                // Takes the first target in collection order whose path is partial or complete,
                // not the closest one.
                for (int i = 0; i < targetsCollection.Count; i++)
                {
                    var target = targetsCollection[i];

                    if (target == null)
                    {
                        return;
                    }
                    
                    if (target.Equals(_minion.AttackTarget)) {
                        return;
                    }

                    if (target.IsShielded() && !Params.targetShieldedVikings) {
                        continue;
                    }
                    
                    // SAFEGUARD
                    if (target.GetTeamId() != _minion.AttackTarget.GetTeamId() && target.IsViable() &&
                        _minion.NavAgent.CalculatePath(target.gameObject.transform.position, path))
                    {
                        if (path.status != NavMeshPathStatus.PathPartial && path.status != NavMeshPathStatus.PathComplete)
                        {
                            continue;
                        }
                        // Checks the agent's current path, not the path just calculated, heads for
                        // its final corner and follows the target, so Run keeps the agent going.
                        if (_minion.NavAgent.path.status == NavMeshPathStatus.PathPartial)
                        {
                            if (_minion.NavAgent.path.corners.Length < 1)
                            {
                                return;
                            }
                            _minion.NavAgent.SetDestination(_minion.NavAgent.path.corners[_minion.NavAgent.path.corners.Length - 1]);
                            _minion.NavAgent.isStopped = false;
                            _minion.MovementState = true;
                            
                            _minion.NavAgent.updateRotation = true;
                            _followedTarget = target;
                            
                            return;
                        }
                        
                        // Target with full path found
                        _followedTarget = target;
                        
                        return;
                    }
                }
            }
        }

        protected virtual void _FollowTarget(AttackTarget target)
        {
            // found a valid target: 
            // * start/continue traveling until within stoppingDistance
            // * continue to rotate to face target
            
            if (target != null)
            {
                if (_minion.NavAgent.isStopped)
                {
                    _minion.NavAgent.isStopped = false;
                }

                _minion.NavAgent.SetDestination(target.gameObject.transform.position);
                _minion.MovementState = true;
                // Stopping distance is the larger of attackDistance and target width plus one:
                // attackDistance 2 with width 1.5 gives 2.5.
                _minion.NavAgent.stoppingDistance = Mathf.Max(Params.attackDistance, target.GetTargetWidth() + 1.0f);

                // Inside the stopping distance, the agent's own rotation is switched off and the
                // minion turns at angularSpeed degrees per second to keep facing the target.
                // Outside it, the agent steers again.
                if (_minion.NavAgent.remainingDistance < _minion.NavAgent.stoppingDistance)
                {
                    _minion.NavAgent.updateRotation = false;
                    var rot = Quaternion.LookRotation((target.gameObject.transform.position -
                                                       _minion.transform.position).WithY(0.0f));
                    _minion.transform.rotation = Quaternion.RotateTowards(_minion.transform.rotation, rot,
                        Params.angularSpeed * Time.deltaTime);

                }
                else
                {
                    _minion.NavAgent.updateRotation = true;
                }
            }
            else
            {
                // With no target, the agent halts and the movement state is cleared.
                _minion.NavAgent.isStopped = true;
                _minion.MovementState = false;
            }
        }

        #endregion

        public override void Stop() {
            _attackProximityRefresh = false;
            // The trigger is null here once Clear has destroyed it. Otherwise both pieces are
            // closed, since an attack can end while a hit window is still open.
            if (attackDmgTrigger != null) {
                attackDmgTrigger.enabled = false;
                attackCollider.enabled = false;
            }
            
            base.Stop();
        }
    }
}
