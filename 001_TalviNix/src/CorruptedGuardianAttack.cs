/*
 * Drives the Corrupted Guardian's combat each frame. On top of the inherited melee attack it adds
 * a thrown axe and a ground stomp, each held back by a patience timer, and a repeating
 * totem-spawning cast once health drops low. Run counts eligible avatars inside the stomp radius
 * and beyond the throw radius, drains the matching patience, and starts a ranged or stomp routine
 * that triggers the actor's animation. Animation events later call back into ThrowAxe and StompHit
 * to deal the damage. The _stompAttacking, _rangedAttacking and _totemSpawning flags are shared by
 * Run and the coroutines so that only one special action runs at a time.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class CorruptedGuardianAttack : MeleeMinionAttack
    {
        [Header("Ranged Attack")] 
        public ObjectPool axesPool;
        public GameFxAssetReference axe;
        public GameFxAssetReference axeHit;
        public GameFxAssetReference hit;
        /// <summary>
        /// Radius of the stomp zone: avatars closer than this drain stomp patience. It is squared
        /// once in Start, so changes made after Start only affect the gizmo.
        /// </summary>
        public float patienceRangeDelimiterStomp = 20f;
        /// <summary>
        /// Radius beyond which avatars drain ranged patience. With the defaults 20 and 22, an
        /// avatar 21 units away (squared 441, between 400 and 484) drains neither timer.
        /// </summary>
        public float patienceRangeDelimiterThrow = 22f;
        /// <summary>
        /// Length of the axe-throw cast in seconds; _RangedAttackRoutine scales it by the minion's
        /// AttackSpeedMultiplier.
        /// </summary>
        public float rangedAttackTime = 2f;
        /// <summary>
        /// Seconds from the start of the cast during which the guardian keeps turning toward its
        /// target before the throw.
        /// </summary>
        public float rangedTrackTime = .8f;
        /// <summary>
        /// Spawn point of the axe: the weapon position with its Y replaced by axeMaxHeight, pushed
        /// this far along the guardian's forward.
        /// </summary>
        public float throwForwardOffset = 6f;
        public float axeMaxHeight = 3f;

        [Header("Stomp Attack")]
        public Collider stompCollider;
        public DamageTrigger stompDamageTrigger;
        /// <summary>
        /// Seconds the stomp cast holds the guardian in place before stomp patience is rerolled.
        /// </summary>
        public float stompAttackTime = 2f;

        /// <summary>
        /// Delay from the start of the heal cast to the totem spawn. healTotemTotalSpawnTime is the
        /// length of the whole cast, so the defaults leave 1 second after the spawn.
        /// </summary>
        public float healTotemSpawnTime = 1.5f;
        public float healTotemTotalSpawnTime = 2.5f;
        [Header("Heal Totems")]
        public Assets.PrefabAssetReference healTotemActor;

        // References
        private CorruptedGuardianParameters _cGuardParam;
        private ValhallaMinionGeometry _minionGeometry;
        private CorruptedGuardianMinionActor _guardianActor;
        private Coroutine _specialAttackRoutine;
        private Coroutine _stompRoutine;

        private bool _stompAttacking;
        private bool _rangedAttacking;
        private bool _totemSpawning;
        /// <summary>
        /// Recounted on every Run while a target is followed.
        /// </summary>
        private int _farTargetsCount;
        private int _nearTargetsCount;
        /// <summary>
        /// Squared radii, compared against squared distances so no square root is needed.
        /// </summary>
        private float _sqDelimiterRangeLow;
        private float _sqDelimiterRangeHigh;
        /// <summary>
        /// Seconds left before each special attack may start. Start sets both to their minimum
        /// waits, and each finished attack rerolls its own.
        /// </summary>
        private float _rangedAttackPatience = 1f;
        private float _stompAttackPatience = 1f;
        /// <summary>
        /// Stays false until the match reaches PLAY. Until then Run does nothing at all, including
        /// the base melee attack.
        /// </summary>
        private bool _readyToFight;
        /// <summary>
        /// Reused for every hit effect; only its single position slot is overwritten.
        /// </summary>
        private GameFxManager.PlayFxData _hitFxData;

        #region Runtime

        protected override void Start()
        {
            base.Start();

            _sqDelimiterRangeLow = patienceRangeDelimiterStomp * patienceRangeDelimiterStomp;
            _sqDelimiterRangeHigh = patienceRangeDelimiterThrow * patienceRangeDelimiterThrow;

            // Start requires the parameters and the actor to be the guardian types. Otherwise
            // these fields are null and the lines below that use them fail.
            _cGuardParam = Params as CorruptedGuardianParameters;
            _guardianActor = _minion as CorruptedGuardianMinionActor;

            // Base damage only. Each stomp rescales it by AttackDamageMultiplier in
            // _StompHitAttack. The trigger and collider stay off until an animation event calls
            // StompHit.
            stompDamageTrigger.damage = (int)_cGuardParam.damage;
            stompDamageTrigger.Owner = _minion.Id;
            stompDamageTrigger.enabled = false;
            // The stomp trigger, the melee trigger and every thrown axe all report to
            // _OnDamageEvent for the hit effect.
            stompDamageTrigger.DamageEvent += _OnDamageEvent;
            
            stompCollider.enabled = false;

            attackDmgTrigger.DamageEvent += _OnDamageEvent;

            _stompAttackPatience = _cGuardParam.stompAttackMinWait;
            _rangedAttackPatience = _cGuardParam.rangedAttackMinWait;

            // Sized for one position, which _OnDamageEvent fills on each hit.
            _hitFxData = new GameFxManager.PlayFxData(_guardianActor.Id, new Vector3[1]);
            
            // The totem routine runs for the minion's lifetime, independently of Run.
            StartCoroutine(_TotemHealingRoutine());

        }

        /// <summary>
        /// Plays the hit effect for everyone 3 units above the receiver when positive damage lands.
        /// Zero or negative damage, or a null receiver, plays nothing.
        /// </summary>
        private bool _OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
        {
            if (damage > 0f)
            {
                if (damageReceiver != null)
                {
                    _hitFxData.data[0] = damageReceiver.transform.position + Vector3.up * 3f;
                    GameManagers.Fx.Play(FxTarget.Everyone, hit, _hitFxData, out _);
                }
            }
            return false;
        }

        public override void Run()
        {
            // Nothing happens before the match state is PLAY. The frame that sets the flag still
            // returns without attacking.
            if (!_readyToFight)
            {
                if (GameManagers.Match != null)
                {
                    if (GameManagers.Match.GetState() == MatchManager.State.PLAY)
                    {
                        _readyToFight = true;
                    }
                }
                return;
            }

            // A totem cast blocks every attack, including the base melee attack.
            if (_totemSpawning)
            {
                return;
            }
            
            // Without a followed target, patience stops draining. A patience that is already at
            // zero can still fire below.
            if (_followedTarget != null)
            {
                // Count targets on each range area
                _nearTargetsCount = 0;
                _farTargetsCount = 0;
                for (int i = 0; i < AvatarState.Instances.Count; i++)
                {
                    var faction = AvatarState.Instances[i].player.character.RoomPlayer.Faction;
                    // Avatars with faction NONE are treated as bosses and HERO avatars as heroes.
                    // Each kind is skipped unless this minion targets it.
                    if (!TargetBosses && faction == PlayerFaction.NONE) /*Boss*/ continue;
                    if (!TargetHeroes && faction == PlayerFaction.HERO) continue;
                    // Distances between the two radii count toward neither zone. With the default
                    // settings, a squared distance under 400 counts as near.
                    if (VectorMath.V3DeltaSqrMagnitude(transform.position, AvatarState.Instances[i].transform.position) < _sqDelimiterRangeLow)
                    {
                        _nearTargetsCount++;
                    }
                    else if (VectorMath.V3DeltaSqrMagnitude(transform.position, AvatarState.Instances[i].transform.position) >
                        _sqDelimiterRangeHigh)
                    {
                        _farTargetsCount++;
                    }
                }

                // Update attack patiences
                if (_farTargetsCount > 0)
                {
                    // Patience drains by frame time whenever at least one avatar is in the zone.
                    // More avatars do not make it drain faster.
                    _rangedAttackPatience -= Time.deltaTime;
                }

                if (_nearTargetsCount > 0)
                {
                    _stompAttackPatience -= Time.deltaTime;
                }
            }

            // Execute attacks
            if (_rangedAttackPatience <= 0f && !_rangedAttacking && !_stompAttacking)
            {
                // Set before the routine starts, so the next Run sees an attack in progress even
                // while the routine is still waiting for a melee swing to finish.
                _rangedAttacking = true;
                if (_specialAttackRoutine != null)
                {
                    StopCoroutine(_specialAttackRoutine);
                }

                StartCoroutine(_RangedAttackRoutine());
                return;
            }

            if (_stompAttackPatience <= 0f && !_stompAttacking && !_rangedAttacking)
            {
                _stompAttacking = true;
                if (_specialAttackRoutine != null)
                {
                    StopCoroutine(_specialAttackRoutine);
                }

                StartCoroutine(_StompAttackRoutine());
                return;
            }

            // Don't perform any other attack while is casting an special attack
            if (_stompAttacking || _rangedAttacking)
            {
                return;
            }

            // Run default attack
            base.Run();
        }

        /// <summary>
        /// Called through the actor when the throw animation reaches its event, and does nothing
        /// without a followed target. It takes a pooled projectile and sets its damage to
        /// rangedProjectileDamage times AttackDamageMultiplier; the int cast truncates, so 10 ×
        /// 1.55 gives 15. It then launches the projectile from the raised, offset weapon point
        /// along the guardian's forward at rangedProjectileSpeed.
        /// </summary>
        public void ThrowAxe()
        {
            if (_followedTarget == null)
            {
                return;
            }

            // The geometry is resolved on the first throw rather than in Start.
            if (_minionGeometry == null)
            {
                _minionGeometry = _minion.Geometry as ValhallaMinionGeometry;
            }
            
            var projectile = axesPool.Get<Projectile>();
            projectile.DamageTrigger.damage = (int) (_cGuardParam.rangedProjectileDamage * _minion.AttackDamageMultiplier);
            projectile.DamageTrigger.rage = 0;
            projectile.DamageTrigger.Owner = _minion.Id;
            projectile.DamageTrigger.damageType = DamageType.Minion;
            projectile.DamageTrigger.DamageEvent += _OnDamageEvent;
            
            projectile.Play(null,
                new[]
                {
                    _minionGeometry.weaponGeometry.transform.position.WithY(axeMaxHeight) +
                    transform.forward * throwForwardOffset,
                    transform.forward * _cGuardParam.rangedProjectileSpeed
                }, null, axe, axeHit);
            
        }

        /// <summary>
        /// Restarting the routine means a second hit event during an active window cancels that
        /// window and opens a new, full one.
        /// </summary>
        public void StompHit()
        {
            if (_stompRoutine != null)
            {
                StopCoroutine(_stompRoutine);
            }

            _stompRoutine = StartCoroutine(_StompHitAttack());
        }

        private void RefreshStompAttackPatience()
        {
            // Unity's float Random.Range includes both ends, so the defaults give a wait of 2 to 5
            // seconds.
            _stompAttackPatience = UnityEngine.Random.Range(_cGuardParam.stompAttackMinWait, _cGuardParam.stompAttackMaxWait);
        }

        private void RefreshRangedAttackPatience()
        {
            _rangedAttackPatience = UnityEngine.Random.Range(_cGuardParam.rangedAttackMinWait, _cGuardParam.rangedAttackMaxWait);
        }
        
        #endregion
        #region Routines

        /// <summary>
        /// Turns on the stomp damage trigger and collider for attackDmgTriggerDuration seconds,
        /// with damage rescaled by the current AttackDamageMultiplier.
        /// </summary>
        private IEnumerator _StompHitAttack()
        {
            // Perform attack
            stompDamageTrigger.damage = (int)(_cGuardParam.damage * _minion.AttackDamageMultiplier);
            stompDamageTrigger.enabled = true;
            stompCollider.enabled = true;

            yield return new WaitForSeconds(attackDmgTriggerDuration);

            // Disable damage
            stompDamageTrigger.enabled = false;
            stompCollider.enabled = false;
        }

        /// <summary>
        /// Waits for any melee swing and any throw to end, then stops the nav agent and raises the
        /// stomp animation event. It holds for stompAttackTime, then releases movement, clears the
        /// flag and rerolls stomp patience. The damage comes from the StompHit animation event, not
        /// from this routine.
        /// </summary>
        private IEnumerator _StompAttackRoutine()
        {
            yield return new WaitUntil(() => !_attacking && !_rangedAttacking);

            _guardianActor.NavAgent.isStopped = true;
            _guardianActor.BeginStompAttack();

            // Frame-time countdown. Unlike the throw, it ignores attack speed.
            float t = stompAttackTime;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            _guardianActor.NavAgent.isStopped = false;
            _stompAttacking = false;

            RefreshStompAttackPatience();
        }

        /// <summary>
        /// Same shape as the stomp routine, except that the cast length scales with
        /// AttackSpeedMultiplier and the guardian turns toward its target early in the cast.
        /// </summary>
        private IEnumerator _RangedAttackRoutine()
        {
            yield return new WaitUntil(() => !_attacking && !_stompAttacking);

            _guardianActor.NavAgent.isStopped = true;
            _guardianActor.BeginAxeAttack();

            float t = rangedAttackTime * _minion.AttackSpeedMultiplier;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;

                // With multiplier 1 and the defaults, t starts at 2, and tracking runs while the
                // elapsed time 2 − t is under 0.8 seconds.
                if (rangedAttackTime - t < rangedTrackTime && _followedTarget != null)
                {
                    // The direction is flattened so the rotation is yaw only. Turning is capped at
                    // angularSpeed degrees per second.
                    var newRotation = Quaternion.LookRotation((_followedTarget.gameObject.transform.position - _minion.transform.position).WithY(0f));
                    _minion.transform.rotation =
                        Quaternion.RotateTowards(_minion.transform.rotation, newRotation, Params.angularSpeed * Time.deltaTime);
                }
            }

            _guardianActor.NavAgent.isStopped = false;
            _rangedAttacking = false;

            RefreshRangedAttackPatience();
        }

        /// <summary>
        /// Runs for the minion's whole life. It first waits until health drops to
        /// minTotemHpPercentage of the maximum (0.5 × 1000 = 500 HP). Each pass then waits until no
        /// totems of this type exist and health is at or under that threshold again, waits a random
        /// cooldown, and casts a totem.
        /// </summary>
        private IEnumerator _TotemHealingRoutine()
        {
            // Wait until boss is hurt below the threshold
            yield return new WaitUntil(() => _minion.HitPoints <= _cGuardParam.minTotemHpPercentage * _cGuardParam.hitpoints);
            float cooldown = UnityEngine.Random.Range(_cGuardParam.minTotemSpawnCooldown, _cGuardParam.maxTotemSpawnCooldown);

            while (_minion.HitPoints > 0f)
            {
                // Yields one frame so each pass of the loop takes at least a frame.
                yield return null;
                
                // Wait until there are no totems in game
                yield return new WaitUntil(() => CorruptedGuardianTotemActor.TotemCount == 0);
                // Wait until boss is hurt again
                yield return new WaitUntil(() => _minion.HitPoints <= _cGuardParam.minTotemHpPercentage * _cGuardParam.hitpoints);
                
                cooldown = UnityEngine.Random.Range(_cGuardParam.minTotemSpawnCooldown, _cGuardParam.maxTotemSpawnCooldown);
                
                // If under hp threshold, wait cooldown time until next totem spawn
                yield return new WaitForSeconds(cooldown);
                
                // Wait until melee and ranged attack routines have finished
                _totemSpawning = true;
                yield return new WaitUntil(() => !_attacking && !_rangedAttacking && !_stompAttacking);

                // Stop boss movement while casting totem spawn
                _minion.NavAgent.isStopped = true;
                _guardianActor.BeginHealTotemSpawn();

                // Wait until animation has reached spawn event
                yield return new WaitForSeconds(healTotemSpawnTime);

                // Place
                SpawnHealingTotem();

                // Wait until boss animation has finished
                yield return new WaitForSeconds((healTotemTotalSpawnTime - healTotemSpawnTime));

                _totemSpawning = false;
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Picks a yaw within ±totemSpawnArc degrees of forward and places the totem
        /// totemSpawnRange units out. The default of 270 is more than 180, so any direction is
        /// possible. If the nav mesh ray from the guardian stops short, the point where it stops is
        /// used instead.
        /// </summary>
        private void SpawnHealingTotem()
        {
            // Spawn in a random position in boss' forward direction
            var randomRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-_cGuardParam.totemSpawnArc, _cGuardParam.totemSpawnArc), 0);
            var spawnPosition = transform.position + randomRotation * transform.forward * _cGuardParam.totemSpawnRange;
            // Raycast to move totem inside navmesh
            _minion.NavAgent.Raycast(spawnPosition, out var navMeshHit);
            // Set position if hit was found
            if (navMeshHit.hit)
            {
                spawnPosition = navMeshHit.position;
            }
            
            // Spawns with the guardian's Id as owner; the totem later finds its guardian by
            // matching this id.
            GameManagers.Actors.Spawn(_minion.Id, healTotemActor.GetPrefab(), spawnPosition, randomRotation);
        }

        /// <summary>
        /// Editor-only display of the two patience radii while the object is selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Draw the stomp and throw range delimiters
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, patienceRangeDelimiterStomp);
            
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, patienceRangeDelimiterThrow);
        }
        #endregion
    }
}
