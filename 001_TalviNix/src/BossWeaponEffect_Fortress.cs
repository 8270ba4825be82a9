/*
 * Runs a boss weapon that guards the owner with a ring of obstacles, keeps ranged minions topped
 * up, and morphs them into eggs and then brutes. It also fires two-eye projectile volleys and
 * drives two rage rays. Setup must run first: it creates the minion spawner and minion lists,
 * reads the weapon params and spawns the ray actors that later code relies on. Match-state changes
 * start and tear down the obstacle layout and minion refill. EffectCommandHandler turns incoming
 * command ids into attacks, obstacle swaps and the upgrade switch. Obstacles move between the
 * defense list, the spawned list and the unused pool through their deactivation and availability
 * callbacks, and the _upgraded flag picks prefabs and minion caps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Obstacle radius, ranged damage radius and the cached minion config are refreshed as actors
    /// spawn, so GetDistanceToDamage and LateUpdate reflect the most recently spawned obstacle and
    /// the first ranged minion.
    /// </summary>
    public class BossWeaponEffect_Fortress : BossWeaponEffect
    {
        /// <summary>
        /// The underlying values are compared against the commandId received in
        /// EffectCommandHandler, so they must stay in step with whatever sends those commands; only
        /// some of them have a case there.
        /// </summary>
        public enum UpdateType : int
        {
            StartRangedAttack = 0,
            EndRangedAttack = 1,
            StartSpecialAttack = 2,
            SpecialAttackHit = 3,
            EndSpecialAttack = 4,
            TargetPos = 5,
            SpawnObstacle = 6,
            MegaDamageBegin = 7,
            MegaDamageEnd = 8,
            UpgradeMinions = 9,
            SynergyAttack = 10,
        }

        /// <summary>
        /// Event ids passed to SendEffectEvent; Spawn is sent with the spawn-point index and
        /// AttackLeft once per eye volley.
        /// </summary>
        public const int c_ItemEffectEvent_Spawn = 1;
        public const int c_ItemEffectEvent_LookAtTarget = 2;
        public const int c_ItemEffectEvent_RageFxPos = 3;
        public const int c_ItemEffectEvent_AttackLeft = 4;
        public const int c_ItemEffectEvent_AttackRight = 5;

        [Header("Obstacle")]
        public Assets.PrefabAssetReference obstacleActor;
        public Assets.PrefabAssetReference upgradedObstacleActor;
        public LayerMask obstacleCollisionMask;

        [Header("Minions")]
        public GameObject spawnerPrefab;
        public Transform[] spawnPositions;
        public float minionSpreadArc = 70f;
        public float minionSpreadDistanceMin = 25f;
        public float minionSpreadDistanceMax = 80f;
        public float targetSyncInterval = 0.1f;
        
        [Header("Projectiles")]
        public ObjectPool projectilePool;
        public ObjectPool flakPool;
        public ObjectPool rageProjectilePool;
        public ObjectPool eyeProjectilePool;
        
        /// <summary>
        /// Holds exactly two rays, one per rage origin; _UpdateRageActors indexes rageOrigins with
        /// the same index, so rageOrigins needs at least two entries.
        /// </summary>
        private FortressRayActor[] _rayActor = new FortressRayActor[2];
        private Vector3 _delta = Vector3.zero;
        
        [Header("Rage")]
        public Transform rageOriginsPivot;
        public Transform[] rageOrigins;
        public Assets.PrefabAssetReference rayActor;

        [Header("FX")] 
        public GameFxAssetReference projectile;
        public GameFxAssetReference eyeProjectile;
        public GameFxAssetReference projectileHit;
        public GameFxAssetReference rageProjectile;
        public GameFxAssetReference rageProjectileHit;
        public GameFxAssetReference minionMorph;
        public GameFxAssetReference eyeProjectileHit;

        /// <summary>
        /// Live ring walls; EffectCommandHandler consumes them from index 0 when an obstacle is
        /// placed elsewhere.
        /// </summary>
        List<FortressObstacleActor> _defenseObstacles = new List<FortressObstacleActor>();
        /// <summary>
        /// Obstacles placed by SpawnObstacle commands, each remembering the ring position of the
        /// wall it replaced in defenseWallPos.
        /// </summary>
        List<FortressObstacleActor> _spawnedObstacles = new List<FortressObstacleActor>();
        /// <summary>
        /// Pool of obstacle actors handed back through OnActorAvailable and reused by
        /// _SpawnObstacle from the end of the list; entries built before the upgrade are purged.
        /// </summary>
        List<FortressObstacleActor> _unusedObstacles = new List<FortressObstacleActor>();
        /// <summary>
        /// Ring positions computed once in OnGamePlaying and reused by MegaDamageEnd to rebuild
        /// every wall.
        /// </summary>
        List<Vector3> _defenseObstaclesPos = new List<Vector3>();
        
        BossWeaponParams_Fortress _fortressWeaponParams;
        /// <summary>
        /// Set only by the UpgradeMinions command; it raises the egg and brute caps and switches
        /// obstacle and ranged-minion prefabs to their upgraded versions.
        /// </summary>
        bool _upgraded = false;
        /// <summary>
        /// ids[0] is overwritten with the chosen spawn-point index before each Spawn effect event.
        /// </summary>
        AvatarItemEffect.EventData _spawnEventData = new AvatarItemEffect.EventData(1, 0);
        AvatarItemEffect.EventData _lookTargetEventData = new AvatarItemEffect.EventData(0, 3);
        AvatarItemEffect.EventData _rageFxPosEventData = new AvatarItemEffect.EventData(2, 3);
        FortressMinionSpawner _minionSpawner;
        Transform _transform;
        List<FortressRangedMinion> _rangedMinions;
        List<MeleeMinion> _bruteMinions;
        List<FortressEggActor> _eggMinions;
        
        Coroutine _trackTargetRoutine;
        Coroutine _gamePlayingRoutine;
        Coroutine _checkMinionsRoutine;
        Coroutine _eggsRoutine;

        float _lastTargetSyncTime;

        /// <summary>
        /// Replaced by projectileSpread + projectileRadius of the latest spawned ranged minion;
        /// used to shorten PrimaryAttack distances.
        /// </summary>
        private float _rangedDamageRadius = 1f;
        private float _obstacleRadius = 1f;

        Queue<FortressUndergroundMinionActor> _fortressUndergroundMinions = new Queue<FortressUndergroundMinionActor>();
        
        /// <summary>
        /// Carries the firing projectile and the hit effect id so _OnBulletHit can stop the
        /// projectile and play the right effect.
        /// </summary>
        private class CollisionData : DamageTrigger.CollisionData
        {
            public Projectile projectile;
            public int hitFx;
        }

        public int RangedMinionCount { get { return _rangedMinions.Count; } }
        public int DefenseObstaclesCount { get { return _defenseObstacles.Count; } }

        /// <summary>
        /// The minion lists exist only when spawnerPrefab is set, and the egg, refill and count
        /// code reads them without a null check.
        /// </summary>
        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            // The spawner is parented to this object and its removal callback keeps the three
            // minion lists in sync with the spawner.
            if (spawnerPrefab)
            {
                GameObject spawnerGO = GameObject.Instantiate(spawnerPrefab, transform);
                _minionSpawner = spawnerGO.GetComponent<FortressMinionSpawner>();

                _minionSpawner.OnMinionRemoved += _OnMinionRemoved;
                _minionSpawner.owner = AvatarState.player.Id;

                _rangedMinions = new List<FortressRangedMinion>();
                _bruteMinions = new List<MeleeMinion>();
                _eggMinions = new List<FortressEggActor>();
            }
            
            _transform = transform;
            _fortressWeaponParams = GetCurrentWeaponParams() as BossWeaponParams_Fortress;
            // Resets a static counter shared by every obstacle actor, so it starts from zero for
            // this weapon.
            FortressObstacleActor.obstacleActorsCount = 0;
            
            // Must follow the params lookup above, because each ray actor is set up with
            // _fortressWeaponParams.
            _SpawnRayActors();
            // Only the master instance listens for the Upgrade state event, so only it switches to
            // the upgraded egg routine.
            if (_ownerState.isMaster)
                _ownerState.stateEventsChannel.AddListener(_OnStateEvent);
            
            if(GameManagers.Match != null)
                GameManagers.Match.OnStateChanged += OnGameStateChanged;

            // Stopping any earlier routine keeps a single egg loop running if Setup is called
            // again.
            if (_eggsRoutine != null)
                StopCoroutine(_eggsRoutine);
            _eggsRoutine = StartCoroutine(_EggsRoutine());
        }

        /// <summary>
        /// Reacts only to an Upgrade event whose bool value is true; it replaces the normal egg
        /// loop with the upgraded one.
        /// </summary>
        protected virtual void _OnStateEvent(int eventId, IEventData data)
        {
            if (eventId == (int)AvatarState.StateEvents.Upgrade)
                if (data is BoolEventData _boolData && _boolData.value)
                {
                    if (_eggsRoutine != null)
                        StopCoroutine(_eggsRoutine);
                    _eggsRoutine = StartCoroutine(_EggsRoutineUpgraded());
                }
        }

        IEnumerator _EggsRoutine()
        {
            // Waits one frame before the first check.
            yield return null;
            // Ends on its own once the owner reports Upgraded, normally after _OnStateEvent has
            // already replaced it.
            while (((BossAvatarState)_ownerState).Upgraded == false)
            {
                // A fresh random delay is drawn each pass, e.g. min 4 and max 8 gives a wait
                // anywhere from 4 to 8 seconds.
                float _eggSpawnDelay = UnityEngine.Random.Range(_fortressWeaponParams.eggSpawnDelayMin, _fortressWeaponParams.eggSpawnDelayMax);
                // Before the upgrade the egg cap is 1, so at most one egg exists and each pass
                // morphs at most one minion.
                if (CanMinionUpgrade() && _rangedMinions.Count > 0)
                {
                    // Walks from the newest ranged minion backward and morphs the first one that
                    // reports ReadyToMorph.
                    for (int _i = _rangedMinions.Count - 1; _i >= 0; _i--)
                    {
                        if (_rangedMinions[_i].ReadyToMorph)
                        {
                            RequestRangedMinionUpgrade(_rangedMinions[_i]);
                            break;
                        }
                    }
                }

                yield return new WaitForSeconds(_eggSpawnDelay);
            }
        }
        
        IEnumerator _EggsRoutineUpgraded()
        {
            // At the switch, every ranged minion is turned into an egg while the egg cap allows
            // it. ReadyToMorph is not checked here, and the loop runs down the list from its end.
            for (int _i = _rangedMinions.Count - 1; _i >= 0; _i--)
            {
                if (CanMinionUpgrade())
                {
                    RequestRangedMinionUpgrade(_rangedMinions[_i]);
                }
            }
            
            yield return null;
            // Unlike the first loop, each pass waits before checking, and the loop stops once the
            // owner leaves the Alive state.
            while (_ownerState.CurrentState == AvatarState.State.Alive)
            {
                float _eggSpawnDelay = UnityEngine.Random.Range(_fortressWeaponParams.eggSpawnDelayMin, _fortressWeaponParams.eggSpawnDelayMax);
                yield return new WaitForSeconds(_eggSpawnDelay);
                if (CanMinionUpgrade() && _rangedMinions.Count > 0)
                {
                    for (int _i = _rangedMinions.Count - 1; _i >= 0; _i--)
                    {
                        if (_rangedMinions[_i].ReadyToMorph)
                        {
                            RequestRangedMinionUpgrade(_rangedMinions[_i]);
                            break;
                        }
                    }
                }
            }
        }

        // attacks
        
        public void RequestRangedMinionUpgrade(FortressRangedMinion rangedMinion)
        {
            // A null minion is ignored. Otherwise the minion is handed to the spawner for removal
            // with a 2-second delay, and an egg is spawned at its transform.
            if (rangedMinion == null)
                return;
            _minionSpawner.RemoveMinion(rangedMinion, 2f); 
            _SpawnEggMinion(rangedMinion.transform);
        }
        
        /// <summary>
        /// Same pattern one stage later: the egg is removed with a 2-second delay and a brute
        /// appears at its transform.
        /// </summary>
        public void RequestEggMinionUpgrade(FortressEggActor fortressEgg)
        {
            if (fortressEgg == null)
                return;
            _minionSpawner.RemoveMinion(fortressEgg, 2f); 
            _SpawnBruteMinion(fortressEgg.transform);
        }

        /// <summary>
        /// Returns true only when a minion with positive hit points was queued for removal, here
        /// with a short 0.1-second delay and no replacement spawn.
        /// </summary>
        public bool RequestRangedMinionConsume(FortressRangedMinion minion)
        {
            if (minion == null)
                return false;
            if (minion.HitPoints > 0f)
            {
                _minionSpawner.RemoveMinion(minion, 0.1f);
                return true;
            }
            return false;
        }

        public bool CanMinionUpgrade()
        {
            // Cap is 1 before the upgrade and eggMinionsCount after it; e.g. eggMinionsCount 3
            // with 2 eggs alive returns true, and with 3 returns false.
            return _eggMinions.Count < (_upgraded ? _fortressWeaponParams.eggMinionsCount : 1);
        }
        
        /// <summary>
        /// Same rule for brutes, with bruteMinionsCount as the upgraded cap.
        /// </summary>
        public bool CanEggUpgrade()
        {
            return _bruteMinions.Count < (_upgraded ? _fortressWeaponParams.bruteMinionsCount : 1);
        }

        /// <summary>
        /// Ranged minions are appended as they spawn, so FindLast returns the most recently spawned
        /// one that matches; the predicate alone decides which qualify.
        /// </summary>
        public FortressRangedMinion GetYoungestAliveRangedMinion(System.Predicate<FortressRangedMinion> predicate)
        {
            return _rangedMinions.FindLast(predicate);
        }

        /// <summary>
        /// Random.Range with integer bounds excludes the upper bound, so any index is valid, but
        /// the list must not be empty or the indexer throws.
        /// </summary>
        public FortressObstacleActor GetRandomDefenseObstacle()
        {
            return _defenseObstacles[UnityEngine.Random.Range(0, _defenseObstacles.Count)];
        }
        
        // gameplay
        
        protected override void OnDestroy()
        {
            // Unsubscribes from match state changes so the match manager no longer calls into a
            // destroyed object.
            base.OnDestroy();

            if(GameManagers.Match != null)
                GameManagers.Match.OnStateChanged -= OnGameStateChanged;
        }
        
        /// <summary>
        /// Picks the spawn point closest to targetPos by squared distance; ties keep the earlier
        /// index. With an empty spawnPositions the index stays -1 and the final indexing throws.
        /// </summary>
        Transform _GetSpawnPosition(out int index, Vector3 targetPos)
        {
            float _minDist = float.MaxValue;
            int _minDistIndex = -1;
            for (int _i = 0; _i < spawnPositions.Length; ++_i)  
            {
                float _distSqr = VectorMath.V3DeltaSqrMagnitude(spawnPositions[_i].position, targetPos);
                if (_distSqr < _minDist)
                {
                    _minDist = _distSqr;
                    _minDistIndex = _i;
                }
            }
            index = _minDistIndex;
            return spawnPositions[_minDistIndex];
        }

        /// <summary>
        /// Chooses uniformly among all spawn points; used for ranged minions.
        /// </summary>
        Transform _GetRandomSpawnPosition(out int index)
        {
            int _rndIndex = UnityEngine.Random.Range(0, spawnPositions.Length);
            index = _rndIndex;
            return spawnPositions[_rndIndex];
        }
        
        void OnGameStateChanged(MatchManager.State state)
        {
            switch (state)  
            {
                case MatchManager.State.PLAY: 
                    _gamePlayingRoutine = StartCoroutine(OnGamePlaying());
                    break;
                // Stops the layout and refill routines and removes every minion at once. The
                // obstacle callbacks are cleared before the lists are emptied, so later
                // deactivations no longer reach _OnObstacleDeactivated.
                case MatchManager.State.END:
                    if (_gamePlayingRoutine != null)
                        StopCoroutine(_gamePlayingRoutine);
                    if (_checkMinionsRoutine != null)
                        StopCoroutine(_checkMinionsRoutine);
                    _minionSpawner.RemoveAllMinions(0f);

                    for (int _i = _defenseObstacles.Count - 1; _i >= 0; --_i)
                    {
                        _defenseObstacles[_i].OnObstacleDeactivated = null;
                    }

                    _defenseObstacles.Clear();
                    
                    for (int _i = _spawnedObstacles.Count - 1; _i >= 0; --_i)
                    {
                        _spawnedObstacles[_i].OnObstacleDeactivated = null;
                    }

                    _spawnedObstacles.Clear();
                    break;
            }
        }

        IEnumerator OnGamePlaying()
        {
            // The ring radius comes from a circumference of count times obstacle diameter; e.g. 12
            // obstacles of radius 1.5 give 36 / 2π ≈ 5.73. A larger defenseWallsRadius such as 8
            // wins over that value.
            float _radius = (_fortressWeaponParams.obstacleMaxCount * _fortressWeaponParams.obstacleRadius * 2)  / (Mathf.PI * 2);
            if (_radius < _fortressWeaponParams.defenseWallsRadius)
                _radius = _fortressWeaponParams.defenseWallsRadius;
            
            // Line-of-sight checks start one unit above the owner's pivot.
            Vector3 _selfCenter = transform.position + Vector3.up;
            for (int _i = 0; _i < _fortressWeaponParams.obstacleMaxCount; ++_i)
            {
                // The step divides 2π by count, so the walls are spread evenly around the ring.
                float _arcValue = _i * ((Mathf.PI * 2) / _fortressWeaponParams.obstacleMaxCount);
                Vector3 _pos = transform.position + new Vector3(Mathf.Sin(_arcValue), 0, Mathf.Cos(_arcValue)) * _radius;

                // Each candidate is tested from 5 units above the ring point.
                Vector3 _checkPos = _pos + Vector3.up * 5; 
                
                // The downward ray of up to 20 units must hit something in the mask, meaning there
                // is ground under the point.
                if (Physics.Raycast(_checkPos, Vector3.down, 20f, obstacleCollisionMask))
                {
                    // The candidate is kept only if nothing in the mask blocks the straight line
                    // from the owner to it, so walls are not placed behind cover.
                    if (!Physics.Raycast(_selfCenter, _checkPos - _selfCenter, (_checkPos - _selfCenter).magnitude, obstacleCollisionMask))
                    {
                        _defenseObstaclesPos.Add(_pos);
                    }
                }
            }
            
            // Orders positions by descending z, so walls with the largest z are spawned first; the
            // comparer never returns 0, so equal z values end in no fixed order.
            _defenseObstaclesPos.Sort((x,y) =>
            {
                return (x.z > y.z) ?  -1 : 1;
            });
            
            for (int _i = 0; _i < _defenseObstaclesPos.Count; _i++)
            {
                var obstacleActor = _SpawnObstacle(_defenseObstaclesPos[_i], true, Vector3.zero);
                _defenseObstacles.Add(obstacleActor);
                // Staggers the wall spawns by a few milliseconds each.
                yield return new WaitForSeconds(0.015f);
            }

            // Minion refill begins only after every ring wall has been spawned.
            _checkMinionsRoutine = StartCoroutine(CheckRangedMinionsRoutine());
        }

        /// <summary>
        /// Spawns three ranged minions on three consecutive frames, then tops the count back up
        /// whenever it drops below rangedMinionsCount.
        /// </summary>
        IEnumerator CheckRangedMinionsRoutine()
        {
            // spawn at the start
            SpawnRangedMinion();
            yield return null;
            SpawnRangedMinion();
            yield return null;
            SpawnRangedMinion();
            while (true)
            {
                // Suspends until a minion has been removed from the list, after which the optional
                // interval delays the replacement.
                yield return new WaitUntil(() => _rangedMinions.Count < _fortressWeaponParams.rangedMinionsCount);
                
                if(_fortressWeaponParams.minionsSpawnInterval > 0f)
                    yield return new WaitForSeconds(_fortressWeaponParams.minionsSpawnInterval);
                
                SpawnRangedMinion();
            }
        }
        
        /// <summary>
        /// Reuses a pooled actor when one exists, moving it and giving it a random yaw; otherwise
        /// spawns a new actor from the prefab that matches the upgrade state.
        /// </summary>
        FortressObstacleActor _SpawnObstacle(Vector3 pos, bool isDefenseWall, Vector3 defenseWallPos)
        {
            FortressObstacleActor _oa = null;
            if (_unusedObstacles.Count > 0)
            {
                int lastId = _unusedObstacles.Count - 1;
                _oa = _unusedObstacles[lastId];
                _unusedObstacles.RemoveAt(lastId);
                _oa.transform.position = pos;
                _oa.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f);
            }
            else
            {
                var obstacle = _upgraded ? upgradedObstacleActor.GetPrefab() : obstacleActor.GetPrefab();
                
                GameObject _actor = GameManagers.Actors.Spawn(AvatarState.Id, obstacle, pos, Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f), null);
            
                _oa = _actor.GetComponent<FortressObstacleActor>();
                // Callbacks are attached only when the actor is first created, so a pooled actor
                // coming back through the reuse branch is not subscribed twice.
                _oa.OnObstacleDeactivated += _OnObstacleDeactivated;
                _oa.OnActorAvailable += _OnObstacleActorAvailable;
            }
            
            // Every obstacle, new or reused, is set up again with its wall role and the ring
            // position it stands in for.
            _oa.Setup(_fortressWeaponParams, isDefenseWall, defenseWallPos, _ownerState);
            
            // The latest obstacle's collider radius becomes the reach used for SecondaryAttack
            // distances.
            _obstacleRadius = _oa.ObstacleCollider.radius;

            return _oa;
        }

        /// <summary>
        /// Non-destroying deactivations, such as those sent by EffectCommandHandler, only drop the
        /// obstacle from its list. Destruction triggers a replacement.
        /// </summary>
        void _OnObstacleDeactivated(FortressObstacleActor obstacle, bool destroyed)
        {
            // A destroyed ring wall returns at its own position after obstacleRespawnTime.
            if (obstacle.isDefenseWall)
            {
                _defenseObstacles.Remove(obstacle);
                
                if (destroyed)
                {
                    StartCoroutine(_RespawnDefenseWall(obstacle.transform.position, _fortressWeaponParams.obstacleRespawnTime)); 
                }
            }
            else
            {
                // A destroyed placed obstacle immediately restores a ring wall at the position of
                // the wall it had taken over.
                _spawnedObstacles.Remove(obstacle);
                
                if (destroyed)
                {
                    var _obs = _SpawnObstacle(obstacle.defenseWallPos, true, Vector3.zero);
                    _defenseObstacles.Add(_obs);
                }
            }
        }

        void _OnObstacleActorAvailable(FortressObstacleActor obstacle)
        {
            // Actors built for the other upgrade state are destroyed instead of pooled, so the
            // pool only holds the current prefab type.
            if (obstacle.upgraded != _upgraded)
            {
                obstacle.DestroyActor(0);
                return;
            }
            _unusedObstacles.Add(obstacle);
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift entries that are still to be checked.
        /// </summary>
        void _CheckObstaclePool()
        {
            for (int _i = _unusedObstacles.Count - 1; _i >= 0; _i--)
            {
                if (_unusedObstacles[_i].upgraded != _upgraded)
                {
                    _unusedObstacles[_i].DestroyActor(0);
                    _unusedObstacles.RemoveAt(_i);
                }
            }
        }

        /// <summary>
        /// Waits the given delay, then spawns a ring wall at pos and adds it to the defense list.
        /// </summary>
        IEnumerator _RespawnDefenseWall(Vector3 pos, float delay)
        {
            yield return new WaitForSeconds(delay);
            
            var obstacleActor = _SpawnObstacle(pos, true, Vector3.zero);
            
            _defenseObstacles.Add(obstacleActor);
        }

        /// <summary>
        /// Spawns a brute at the spawn point nearest targetPos and broadcasts that point's index
        /// through the Spawn effect event.
        /// </summary>
        void _SpawnBruteMinion(Vector3 targetPos)
        {
            if (_minionSpawner)
            {
                Transform _spawnPos = _GetSpawnPosition(out int _spIndex, targetPos);
                MeleeMinion _brute = _minionSpawner.SpawnBrute(_spawnPos) as MeleeMinion;
                if (_brute)
                {
                    _bruteMinions.Add(_brute);
                    _spawnEventData.ids[0] = (ushort)_spIndex;
                    SendEffectEvent(c_ItemEffectEvent_Spawn, _spawnEventData);
                }
            }
        }

        /// <summary>
        /// Spawns the brute at the given transform, usually the egg's position, and plays the morph
        /// effect there for everyone.
        /// </summary>
        void _SpawnBruteMinion(Transform targetTransform)
        {
            if (_minionSpawner)
            {
                MeleeMinion _brute = _minionSpawner.SpawnBrute(targetTransform) as MeleeMinion;
                if (_brute)
                {
                    _bruteMinions.Add(_brute);
                    GameManagers.Fx.Play(FxTarget.Everyone, minionMorph, new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[]{_brute.transform.position}), out _, null);
                }
            }
        }

        /// <summary>
        /// Spawns the egg at the morphing minion's position. It is only tracked in _eggMinions if
        /// the spawner returned a FortressEggActor.
        /// </summary>
        void _SpawnEggMinion(Transform targetTransform)
        {
            if (_minionSpawner)
            {
                FortressEggActor _egg = _minionSpawner.SpawnEgg(targetTransform) as FortressEggActor;
                if (_egg)
                {
                    // Gives the egg a reference to this weapon.
                    _egg.weaponEffect = this;
                    _eggMinions.Add(_egg);
                    GameManagers.Fx.Play(FxTarget.Everyone, minionMorph, new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[]{_egg.transform.position}), out _, null);
                }
            }
        }

        /// <summary>
        /// Uses the upgraded ranged prefab once _upgraded is set. Nothing happens without a spawner
        /// or if the spawn result is not a FortressRangedMinion.
        /// </summary>
        public void SpawnRangedMinion()
        {
            if (_minionSpawner)
            {
                int _spIndex;
                var _spawnPos = _GetRandomSpawnPosition(out _spIndex);
                FortressRangedMinion _ranged = null;
                if (_upgraded)
                {
                    _ranged = _minionSpawner.SpawnUpgradedRanged(_spawnPos) as FortressRangedMinion;
                }
                else
                {
                    _ranged = _minionSpawner.SpawnRanged(_spawnPos) as FortressRangedMinion;
                }
                
                if (_ranged)
                {
                    _ranged.weaponEffect = this;
                    // Only the first ranged minion's config is kept; LateUpdate will not fire eye
                    // volleys until this is set.
                    if (_minionConfig == null)
                    {
                        _minionConfig = _ranged.Config;
                    }
                    _rangedMinions.Add(_ranged);
                    // The spawn index is cast to ushort for the event payload.
                    _spawnEventData.ids[0] = (ushort)_spIndex;
                    SendEffectEvent(c_ItemEffectEvent_Spawn, _spawnEventData);

                    // e.g. spread 1.0 and projectile radius 0.5 give a 1.5 reach for PrimaryAttack
                    // distance checks.
                    _rangedDamageRadius = _ranged.Config.projectileSpread + _ranged.Config.projectileRadius;
                }
            }
        }

        /// <summary>
        /// Spawns one ray actor per slot, placed at x = -1 and x = 1, and sets each up with the
        /// weapon params and owner.
        /// </summary>
        void _SpawnRayActors()
        {
            for (int _i = 0; _i < _rayActor.Length; _i++)
            {
                Vector3 _pos = new Vector3(-1 + _i * 2, 0, 0);
                GameObject _actor = GameManagers.Actors.Spawn(AvatarState.Id, rayActor.GetPrefab(), _pos, Quaternion.identity, null);
                _rayActor[_i] = _actor.GetComponent<FortressRayActor>();
                _rayActor[_i].Setup(_fortressWeaponParams, _ownerState);
            }
        }

        // effects

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            // The base handler runs first, then the command id is cast to UpdateType; ids with no
            // case below are ignored here.
            base.EffectCommandHandler(data);
            BossWeaponEffect_Fortress.UpdateType type = (BossWeaponEffect_Fortress.UpdateType)data.commandId;
            
            switch (type)
            {
                case BossWeaponEffect_Fortress.UpdateType.StartRangedAttack:
                    rangeAttacking = true;
                    _attackEventData.type = DamageType.PrimaryAttack;
                    break;
                case BossWeaponEffect_Fortress.UpdateType.EndRangedAttack:
                    rangeAttacking = false;
                    break;
                // Placing an obstacle consumes an existing one: the first ring wall if any remain,
                // otherwise the oldest placed obstacle. The consumed one is deactivated without
                // counting as destroyed, so it does not respawn. When nothing is left to consume,
                // no obstacle is placed.
                case BossWeaponEffect_Fortress.UpdateType.SpawnObstacle:
                    // spawn obstacle
                    AvatarItem.EffectParamsEventData eventDataSpawn = data as AvatarItem.EffectParamsEventData;
                    // The position arrives as the first three floats of the params payload.
                    Vector3 spawnPos = new Vector3(eventDataSpawn.data[0], eventDataSpawn.data[1], eventDataSpawn.data[2]);
                    Vector3 defenseWallPos = Vector3.zero;
                    bool _obstacleDeactivated = false;
                    if (_defenseObstacles.Count > 0)
                    {
                        // first defense walls
                        defenseWallPos =  _defenseObstacles[0].transform.position;
                        _defenseObstacles[0].Deactivate(false);
                        _obstacleDeactivated = true;
                    }
                    else if (_spawnedObstacles.Count > 0)
                    {
                        // then spawned
                        defenseWallPos = _spawnedObstacles[0].defenseWallPos;
                        _spawnedObstacles[0].Deactivate(false);
                        _obstacleDeactivated = true;
                    }
                    
                    // if no walls left -> don't spawn
                    if (_obstacleDeactivated)
                    {
                        // The new obstacle remembers the ring position it stands in for, so
                        // destroying it restores a wall there.
                        var obstacle =  _SpawnObstacle(spawnPos, false, defenseWallPos);
                        _spawnedObstacles.Add(obstacle);
                    }
                    break;
                // Starts aiming the rage pivot at the target each frame and raises the attack and
                // rage-start events.
                case BossWeaponEffect_Fortress.UpdateType.StartSpecialAttack:
                    _trackTargetRoutine = StartCoroutine(_TrackTarget());
                    _attackEventData.type = DamageType.RageAttack;
                    GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    GameManagers.Events.Trigger("RageAbilityStart", _actionData);
                    break;
                // Expects StartSpecialAttack to have started tracking. It freezes the aim, then
                // fires the rays for rageProjectileTime seconds.
                case BossWeaponEffect_Fortress.UpdateType.SpecialAttackHit:
                    StopCoroutine(_trackTargetRoutine);
                    _trackTargetRoutine = null;
                    StartCoroutine(_UpdateRageActors());
                    break;
                case BossWeaponEffect_Fortress.UpdateType.EndSpecialAttack:
                    GameManagers.Events.Trigger("RageAbilityEnd", _actionData);
                    if (_trackTargetRoutine != null)
                    {
                        StopCoroutine(_trackTargetRoutine);
                        _trackTargetRoutine = null;
                    }
                    break;
                // Each loop ends only if Deactivate leads to the obstacle being removed from its
                // list through _OnObstacleDeactivated; the non-destroying flag means nothing
                // respawns.
                case BossWeaponEffect_Fortress.UpdateType.MegaDamageBegin:
                    while (_defenseObstacles.Count > 0)
                    {
                        _defenseObstacles[0].Deactivate(false);
                    }

                    while (_spawnedObstacles.Count > 0)
                    {
                        _spawnedObstacles[0].Deactivate(false);
                    }
                    break;
                // Rebuilds one ring wall at every stored ring position, all in one frame.
                case BossWeaponEffect_Fortress.UpdateType.MegaDamageEnd:
                    for (int _i = 0; _i < _defenseObstaclesPos.Count; _i++)
                    {
                        var obstacleActor = _SpawnObstacle(_defenseObstaclesPos[_i], true, Vector3.zero);
                        _defenseObstacles.Add(obstacleActor);
                    }
                    break;
                // Flags the upgrade and purges pooled obstacles of the old type, so later
                // obstacles use the upgraded prefab.
                case BossWeaponEffect_Fortress.UpdateType.UpgradeMinions:
                    _upgraded = true;
                    _CheckObstaclePool();
                    break;
            }
        }
    
        /// <summary>
        /// Each frame, while elapsed time is below rageProjectileTime, ray i is aimed from
        /// rageOrigins[i] to the boss's current target. Both rays are then deactivated.
        /// </summary>
        IEnumerator _UpdateRageActors()
        {
            float time = 0;
            while (time < _fortressWeaponParams.rageProjectileTime)
            {
                for (int _i = 0; _i < _rayActor.Length; _i++)
                {
                    _rayActor[_i].Run(rageOrigins[_i].position, ((BossAvatarState) AvatarState).TargetPosition);
                }
                time += Time.deltaTime;
                yield return null;
            }
            _rayActor[0].Deactivate();
            _rayActor[1].Deactivate();
        }
        
        void _OnBulletHit(DamageTrigger.CollisionData data)
        {
            CollisionData collData = data as CollisionData;
            // collided with environment
            if (data.collider.gameObject.layer == PhysicsUtils.c_layer_Environment || data.collider.gameObject.layer == PhysicsUtils.c_layer_HardWalls)
            {
                // Projectiles stop on environment or hard-wall layers; on other hits they keep
                // flying. The hit effect plays in both cases.
                collData.projectile.Stop();
            }
            // The hit effect carries the trigger's damage type and damage value.
            GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId, collData.hitFx, new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[]{collData.collisionPoint}, null, new GameFxManager.DamageFxData()
            {
                dmgType = (int)data.trigger.damageType,
                damage = data.trigger.damage
            }));
        }
        
        void _OnMinionRemoved(BaseMinion minion)
        {
            // remove from list
            if (minion.GetType() == typeof(FortressRangedMinion))
            {
                // Matching is by exact runtime type, so a subclass of these minion types would not
                // be removed from any list.
                _rangedMinions.Remove(minion as FortressRangedMinion);
            }else if (minion.GetType() == typeof(MeleeMinion))
            {
                _bruteMinions.Remove(minion as MeleeMinion);
            }else if (minion.GetType() == typeof(FortressEggActor))
            {
                _eggMinions.Remove(minion as FortressEggActor);
            }
        }

        /// <summary>
        /// Runs until stopped by the special-attack commands, turning the rage pivot toward the
        /// target every frame.
        /// </summary>
        IEnumerator _TrackTarget()
        {
            while (true)
            {
                VectorMath.V3Sub(((BossAvatarState)AvatarState).TargetPosition, _transform.position, out _delta);
                _delta.Normalize();
                rageOriginsPivot.rotation = Quaternion.LookRotation(_delta);
                yield return null;
            }
        }

        public override float GetDistanceToDamage(Vector3 pos, Vector3 targetPos, DamageType damageType)
        {
            switch (damageType)
            {
                case DamageType.PrimaryAttack:
                    // The ranged reach is subtracted and the result clamped at zero; e.g. distance
                    // 10 with reach 1.5 gives 8.5, and distance 1 gives 0.
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(targetPos, pos) - _rangedDamageRadius,0f);
                case DamageType.SecondaryAttack:
                    return Mathf.Max(VectorMath.V3DeltaMagnitude(targetPos, pos) - _obstacleRadius,0f);
                case DamageType.RageAttack:
                    return VectorMath.V3DeltaMagnitude(targetPos, pos);
            }
            // Damage types not listed count as unreachable.
            return float.MaxValue;
        }
        
        // lateUpdate
        
        float _lastEyeAttackTime;
        /// <summary>
        /// Per-eye motion arrays are kept and rewritten by each shot, so each eye fills its own
        /// array.
        /// </summary>
        bool _lastEyeLeft = false;
        [HideInInspector]
        public bool rangeAttacking;
        FortressRangedMinionParameters _minionConfig;
        private Vector3[] _motionParamsLeft = new Vector3[2];
        private Vector3[] _motionParamsRight = new Vector3[2];
        /// <summary>
        /// While a ranged attack is active, a volley of one shot per eye fires whenever more than
        /// attackInterval seconds have passed since the last one. It waits until a ranged minion
        /// has supplied a config.
        /// </summary>
        private void LateUpdate()
        {
            if (rangeAttacking && _fortressWeaponParams != null && _minionConfig != null)
            {
                float _time = Time.time;
                if (_time - _lastEyeAttackTime > _fortressWeaponParams.attackInterval)
                {
                    GameManagers.Events.Trigger("AttackAttempt", _attackEventData);
                    _lastEyeAttackTime = _time;
                    // A single AttackLeft effect event is sent per volley, even though both eyes
                    // fire.
                    SendEffectEvent(c_ItemEffectEvent_AttackLeft, AvatarItemEffect.EventData.c_Empty);
                    _EyeShoot(((BossGeometry_Fortress) AvatarState.avatar.Geometry).leftEyeBone, _motionParamsLeft);
                    _EyeShoot(((BossGeometry_Fortress) AvatarState.avatar.Geometry).rightEyeBone, _motionParamsRight);
                }
            }
        }

        /// <summary>
        /// The projectile deals no direct damage or rage; its damage comes from the flak area
        /// created where it lands.
        /// </summary>
        void _EyeShoot(Transform t, Vector3[] _motionParams)
        {
            Projectile _projectile = eyeProjectilePool.Get<Projectile>();
            _projectile.stopOnFirstHit = true;
            // Fields are reset on each pooled projectile, because an earlier use may have left
            // other values.
            _projectile.DamageTrigger.damage = 0;
            _projectile.DamageTrigger.rage = 0;
            _projectile.DamageTrigger.damageType = DamageType.PrimaryAttack;
            _projectile.DamageTrigger.customData = null;
            
            _projectile.GetComponent<SphereCollider>().radius = _minionConfig.projectileRadius;
            
            // The shot starts 2 units along the bone's right axis from the eye.
            _motionParams[0] = t.position + t.right *2;
            VectorMath.V3Sub(((BossAvatarState)AvatarState).TargetPosition, t.position, out _motionParams[1]);
            // The direction toward the target is normalized and scaled to projectileSpeed, so
            // speed does not depend on distance.
            _motionParams[1] = _motionParams[1].normalized * _fortressWeaponParams.projectileSpeed;
            _projectile.Play(AvatarState.player, _motionParams, _OnEyeProjectileHit, eyeProjectile, eyeProjectileHit);
        }

        void _OnEyeProjectileHit(DamageTrigger.CollisionData data)
        {
            WeaponFlakArea _weaponFlakArea = flakPool.Get<WeaponFlakArea>();
            _weaponFlakArea.transform.position = data.collisionPoint;
            
            // Flak damage and rage are truncated to int; e.g. 12.9 becomes 12. Damage from the
            // area reports back through OnDamageEvent.
            _weaponFlakArea.Setup(AvatarState, data.collisionPoint, (int)_fortressWeaponParams.flakDamage, DamageType.PrimaryAttack, 
                (int)_fortressWeaponParams.flakRage, _fortressWeaponParams.flackRadius, _fortressWeaponParams.flackTime, 0, OnDamageEvent);
        }
        
        public override bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            // Damage numbers are shown only for receivers with a valid owner and a positive
            // damageDealt. The displayed value is the trigger's damage, not damageDealt.
            if (damageReceiver.OwnerId != EntityId.Invalid)
            {
                if (damageDealt > 0)
                {
                    var eventData = new GameFxManager.PlayFxData(_ownerState.Id, null, null, new GameFxManager.DamageFxData(), -1);
                    eventData.dmgData.dmgType = (int)damageTrigger.damageType;
                    eventData.dmgData.damage = damageTrigger.damage;
                    eventData.targetId = (int) damageReceiver.OwnerId.Value;	
                    
                    GameManagers.Fx.Play(FxTarget.Everyone, GameManagers.Fx.damageNumbers, eventData, out _, null);
                }
            }
            // The base result is returned whether or not damage numbers were played.
            return base.OnDamageEvent(damageTrigger, damageReceiver, damageDealt);
        }
    }
}
