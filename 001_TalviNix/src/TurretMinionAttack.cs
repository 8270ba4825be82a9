/*
 * Drives a turret's aiming and firing through two coroutines started in Initialize. The targeting
 * routine periodically scans the enemy target collection and keeps the nearest viable enemy that
 * passes the range and line-of-sight check. The shooting routine runs on a cadence scaled by
 * attack speed: it updates the power state from the owner's distance, drops targets lost too long,
 * and fires when the turret faces its target within the allowed angle. Update turns the rigidbody
 * toward the target. Shots come from fire points in rotation or all at once, either directly or
 * later through the animation event that calls FireBullet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalviNix
{
    //--------------------------------------------------------------------------------------------------
    public class TurretMinionAttack : MinionAttack
    {
        /// <summary>
        /// When false, Update leaves the rotation alone, and the turret fires only if it already
        /// faces its target.
        /// </summary>
        public bool targetTracking = true;

        //--- Editor settings -----------------------------------------------------------------------
        public GameFxAssetReference bullet;
        public GameFxAssetReference bulletHit;
        public GameFxAssetReference flak;
        public LayerMask blockingLayerMask;
        public bool ballisticShot;
        [HeaderAttribute("Ammo")]
        public ObjectPool bulletPool;
        public ObjectPool flakPool;
        /// <summary>
        /// When set, the shooting routine only triggers the animation, and the projectiles are
        /// launched from FireBullet on the animator's Attack event.
        /// </summary>
        public bool waitForFireEvent = false;
        /// <summary>
        /// When set, each shot launches one projectile from every fire point instead of cycling
        /// through them.
        /// </summary>
        public bool syncronousFirepoints = false;
        public float hostilityDelay = 0.2f;

        //--- Private vars. -------------------------------------------------------------------------
        private TurretMinionGeometry _turretGeometry;
        private TurretMinionParameters _config;
        private AttackTarget _target;
        private AvatarState _owner;
        private AbilityItemEffect_Turret _abilityEffect;
        private TurretMinion _turretMinion;
        private Rigidbody rb;
        private Quaternion rot;
        private TargetManager.AttackTargetsCollection _targetsCollection;

        //--- Control vars --------------------------------------------------------------------------
        private float _attkSqrDist;
        /// <summary>
        /// Squared distances let range checks skip square roots; _powerLossSqDist is -1 when power
        /// loss is disabled.
        /// </summary>
        private float _maxAttackRangeSqDist;
        private float _minAttackRangeSqDist;
        private float _powerLossSqDist;
        private float _timeSinceTargetLoss = 0;
        private float _timeSincePowerLoss = 0;
        private int _targetCollectionIdx = 0;
        private Transform[] _firePoints;
        private int _firePointIdx = 0;

        //--- Overrides -----------------------------------------------------------------------------
        public override void Initialize()
        {
            base.Initialize();

            _owner = PlayerEntity.GetPlayerEntity(_minion.ownerId).AvatarState;
            _turretMinion = _minion as TurretMinion;
            _turretGeometry = _minion.Geometry as TurretMinionGeometry;
            _config = _minion.Parameters as TurretMinionParameters;

            // The owner's ability item effect, used to report this turret's power state and to
            // dismantle it.
            _abilityEffect = _owner.ItemEffects[((HeroAvatar)_owner.avatar).AbilityItem.id] as AbilityItemEffect_Turret;
            _firePoints = _turretGeometry.firePoints;

            rb = GetComponent<Rigidbody>();

            _maxAttackRangeSqDist = Mathf.Pow(_config.maxTargetingRange, 2);
            _minAttackRangeSqDist = Mathf.Pow(_config.minTargetingRange, 2);

            // E.g. a power loss range of 50 gives 2500; zero or below disables power loss, which
            // _UpdateRanges reads as always powered.
            if (_config.powerLossRange > 0)
            {
                _powerLossSqDist = Mathf.Pow(_config.powerLossRange, 2);
            }
            else
            {
                _powerLossSqDist = -1;
            }

            _targetsCollection = GameManagers.Targeting.GetTargetCollection(_config.enemyAffiliation);
            StartCoroutine(_ShootingRoutine());
            StartCoroutine(_TargetingRoutine());
        }
        
        private void Update()
        {
            if(!targetTracking)
            {
                return;
            }

            if (_target == null || !_turretMinion.PowerStatus)
            {
                return;
            }
            else
            {
                // Heights are flattened so the turret only yaws toward the target.
                rot = Quaternion.LookRotation(_target.transform.position.WithY(0) - this.transform.position.WithY(0));
                // RotateTowards caps each frame's turn at angularSpeed degrees.
                rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, rot, _config.angularSpeed));
            }
        }

        private IEnumerator _ShootingRoutine()
        {
            // The setup wait shrinks as MovementSpeedMultiplier grows, e.g. a 2 s setup time at
            // multiplier 2 waits 1 s.
            yield return new WaitForSeconds(_config.setupTime / _turretMinion.MovementSpeedMultiplier);       // setup phase

            while (_minion.State != Actor.States.Dead)
            {
                // E.g. attackDuration 1 at AttackSpeedMultiplier 2 checks every 0.5 s, though the
                // loss timers below still add the unscaled attackDuration.
                yield return new WaitForSeconds(_config.attackDuration / _turretMinion.AttackSpeedMultiplier);     // attack cadence

                Transform firePoint = GetCurrentFirePoint();
                if(firePoint == null)
                {
                    // Fails e.g. when owner is destroyed and turret slowly falls to the ground
                    continue;
                }

                // Power is re-evaluated on every cadence tick, even while there is no target.
                _UpdateRanges();

                if (_target == null || !_turretMinion.FireControlActive || !_turretMinion.PowerStatus)
                {
                    continue;
                }

                float angle2targ = Vector3.Angle((_target.transform.position - this.transform.position).WithY(0), firePoint.forward);

                if (_CheckAttackRange(_target))
                {
                    _timeSinceTargetLoss = 0;
                }
                else
                {
                    // The timer counts in attack durations. With attackDuration 1 and
                    // targetLostTime 3, the target is dropped on the fourth consecutive failed
                    // check, since 3 is not greater than 3.
                    _timeSinceTargetLoss += _config.attackDuration;
                    if (_timeSinceTargetLoss > _config.targetLostTime)
                    {
                        _target = null;
                    }
                }

                // Fires only while the target lies within maxAngleDeviation degrees of the fire
                // point's forward direction on the ground plane and was not just dropped above.
                if (Mathf.Abs(angle2targ) <= _config.maxAngleDeviation && _target)
                {
                    // fire a bullet 
                    if(!waitForFireEvent)
                    {
                        _ShootAtTarget(_target.GetBallisticPoint());
                    }

                    // Raises the shoot event in both modes; with waitForFireEvent, the resulting
                    // animation event does the actual launch.
                    _turretMinion.Shoot();
                }
            }
        }

        private void _ShootAtTarget(Vector3 ballisticPoint)
        {
            System.Action<Vector3> fireAtTarget = (Vector3 aimPoint) =>
            {
                Transform firePoint = GetCurrentFirePoint();
                if(firePoint == null)
                {
                    return;
                }
                Vector3[] path;

                if (ballisticShot)
                {
                    path = new Vector3[3];
                    path[0] = firePoint.position;
                    float distance = VectorMath.V3DeltaMagnitude(path[0], aimPoint);
                    // Arc height scales with distance between the configured bounds, e.g. heights
                    // 1 to 5 over ranges 0 to 100 give 3 at distance 50.
                    float height = Mathf.Lerp(_config.ballisticHeight.min, _config.ballisticHeight.max, Mathf.InverseLerp(_config.minTargetingRange, _config.maxTargetingRange, distance));
                    // GetBallisticArc fills the remaining path entries from the start point,
                    // speed, target and peak height.
                    MotionMath.GetBallisticArc(path[0], _config.bulletSpeed, aimPoint, path[0].y + height, out path[1], out path[2].x);
                }
                else
                {
                    // A straight shot's path is the start position followed by the fire point's
                    // forward direction scaled by bulletSpeed.
                    path = new Vector3[] { firePoint.position, firePoint.forward * _config.bulletSpeed };
                }

                Projectile bul = bulletPool.Get<Projectile>();

                // Damage is truncated to int after scaling, e.g. 25 at multiplier 1.5 gives 37.
                bul.DamageTrigger.damage = (int)(_config.damage * _turretMinion.AttackDamageMultiplier);
                bul.DamageTrigger.rage = 0;
                bul.DamageTrigger.Owner = _minion.Id;
                bul.DamageTrigger.TeamId = _minion.AttackTarget.GetTeamId();
                bul.DamageTrigger.OwnerAvatarState = _owner;
                bul.DamageTrigger.damageType = DamageType.Minion;
                bul.DamageTrigger.HostilityActivationDelay = hostilityDelay;

                bul.Play(
                    _minion,
                    path,
                    _OnProjectileHit,
                    (int)bullet,
                    (int)bulletHit
                );
            };

            if (!syncronousFirepoints)
            {
                fireAtTarget(ballisticPoint);
                // E.g. with three fire points, index 2 wraps to 0 after firing.
                _firePointIdx = (_firePointIdx + 1) % _firePoints.Length;   // fire from next fire point in sequence
            }
            else
            {
                // All fire points fire in order, then the index returns to 0 so the next
                // single-point shot starts from the first.
                _firePointIdx = 0;
                while(_firePointIdx < _firePoints.Length)
                {
                    fireAtTarget(ballisticPoint);
                    _firePointIdx++;
                }
                _firePointIdx = 0;
            }
        }

        private void _SpawnFlakAtPosition(Vector3 pos)
        {
            var flakEvent = flakPool.Get<WeaponFlakArea>();

            flakEvent.DamageArea.OwnerAvatarState = _owner;
            // Flak takes its team from the owner's room player, whereas bullets take the turret
            // attack target's team.
            flakEvent.DamageArea.TeamId = _owner.player.character.RoomPlayer.TeamId;

            flakEvent.Setup(
                _owner.player, pos,
                (int)_config.flakDamage,
                DamageType.Minion,
                (int)_config.rageGeneration,
                _config.flakRange,
                _config.flakTime,
                (int)flak,
                _OnFlakHit
            );
        }

        private void _OnProjectileHit(DamageTrigger.CollisionData collisionData)
        {
            // Each projectile hit spawns a flak area at the collision point when a flak pool is
            // assigned.
            if (flakPool != null)
            {
                _SpawnFlakAtPosition(collisionData.collisionPoint);
            }
        }

        private bool _OnFlakHit(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
        {
            return true;
        }

        /// <summary>
        /// Method called by the turret model with an animation event.
        /// Fires a bullet when the target is correctly aimed.
        /// </summary>
        public void FireBullet()
        {
            // Ignored unless this turret waits for the animation event; otherwise the shooting
            // routine has already launched the shot.
            if (!waitForFireEvent)
            {
                return;
            }

            // Rechecks target and state because the animation event arrives after the shooting
            // routine's own checks.
            if (_target == null || !_turretMinion.FireControlActive || !_turretMinion.PowerStatus)
            {
                return;
            }

            _ShootAtTarget(_target.GetBallisticPoint());
        }

        private IEnumerator _TargetingRoutine()
        {
            AttackTarget potentialTarget = null;
            int targetCollectionIdx = 0;

            while (_turretMinion.IsAlive())
            {
                // Scans run every two attack durations and yield a frame per candidate, so one
                // scan spreads over as many frames as there are targets.
                yield return new WaitForSeconds(_config.attackDuration * 2);
                _attkSqrDist = float.MaxValue;
                potentialTarget = null;
                float attkSqrDist = _attkSqrDist;
                for (targetCollectionIdx = 0; targetCollectionIdx < _targetsCollection.Count; targetCollectionIdx++)
                { 
                    if (!_targetsCollection[targetCollectionIdx].IsViable())
                    {
                        yield return null;
                        continue;
                    }

                    // A target with team 0 is never skipped as friendly; other targets on the
                    // turret's own team are.
                    if (_targetsCollection[targetCollectionIdx].GetTeamId() != 0 && 
                        _targetsCollection[targetCollectionIdx].GetTeamId() == _minion.AttackTarget.GetTeamId())
                    {
                        yield return null;
                        continue;
                    }

                    attkSqrDist = VectorMath.V3DeltaSqrMagnitude(_targetsCollection[targetCollectionIdx].transform.position, this.transform.position);

                    // Keeps the closest candidate that passes _CheckAttackRange; the range and
                    // line-of-sight test runs only for candidates closer than the current best.
                    if (attkSqrDist < _attkSqrDist && _CheckAttackRange(_targetsCollection[targetCollectionIdx]))
                    {
                        potentialTarget = _targetsCollection[targetCollectionIdx];
                        _attkSqrDist = attkSqrDist;
                    }

                    yield return null;
                }
                // potentialTarget is reset each scan, so a scan that finds nothing in range leaves
                // no target.
                _target = potentialTarget;
            }
        }

        private void _UpdateRanges()
        {
            if (_owner == null)
            {
                return;
            }

            // Powered when power loss is disabled or the owner is within range, e.g. range 50 with
            // the owner 40 m away gives 1600 < 2500.
            _turretMinion.PowerStatus = _powerLossSqDist < 0 || VectorMath.V3DeltaSqrMagnitude(_owner.transform.position, this.transform.position) < _powerLossSqDist;

            if (_abilityEffect == null)
            {
                return;
            }

            if (_abilityEffect.ActiveTurret == null)
            {
                return;
            }

            // Only the ability's currently active turret reports power and counts toward
            // self-destruct.
            if (_abilityEffect.ActiveTurret != _turretMinion)
            {
                return;
            }

            if (_abilityEffect)
            {
                _abilityEffect.SetPowerStatus(_turretMinion.PowerStatus, _turretMinion);
            }

            if (_turretMinion.PowerStatus)
            {
                _timeSincePowerLoss = 0f;
            }
            else
            {
                _timeSincePowerLoss += _config.attackDuration;
                // Counts unpowered cadence ticks in attack durations. Exceeding
                // powerLossSelfDestructTime dismantles the turret through the ability, e.g. on the
                // fourth tick at duration 1 with limit 3.
                if (_abilityEffect && _timeSincePowerLoss > _config.powerLossSelfDestructTime)
                {
                    _abilityEffect.DismantleTurret();
                }
            }
        }

        private bool _CheckAttackRange(AttackTarget target)
        {
            // Rejects targets farther than maxTargetingRange or nearer than minTargetingRange.
            if (VectorMath.V3DeltaSqrMagnitude(this.transform.position, target.transform.position) > _maxAttackRangeSqDist)
            {
                return false;
            }

            if (VectorMath.V3DeltaSqrMagnitude(this.transform.position, target.transform.position) < _minAttackRangeSqDist)
            {
                return false;
            }

            // Line of sight is cast from the current fire point to the target, with the target
            // point lowered or raised to the fire point's height.
            if (Physics.Linecast(GetCurrentFirePoint().position, target.transform.position.WithY(GetCurrentFirePoint().position.y), blockingLayerMask))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the Firepoint which is currently up for firing.
        /// </summary>
        /// <returns></returns>
        private Transform GetCurrentFirePoint()
        {
            // Relies on _firePointIdx staying within the array, which the modulo and reset in
            // _ShootAtTarget maintain.
            return _firePoints[_firePointIdx];
        }
    }
}
