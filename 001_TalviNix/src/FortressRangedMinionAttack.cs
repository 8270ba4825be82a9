/*
 * Drives a ranged minion on each Run. It moves to a random point in an arc in front of the boss,
 * faces the boss's target once nearly stopped, and fires when allowed. A shot takes a pooled
 * projectile with zero direct damage and sends it on a ballistic arc toward a jittered target
 * point. The damage lands on impact, through a pooled flak area built from the minion's config.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressRangedMinionAttack : MinionEventAttack
    {
        public Vector3 firePosOffset;

        float _lastAttackTime;
        Transform _transform;
        FortressRangedMinion _rangedMinion;

        public override void Initialize()
        {
            base.Initialize();
            // Starting at 0 allows the first shot once Time.time exceeds projectileFireInterval.
            _lastAttackTime = 0f;
            _rangedMinion = _minion as FortressRangedMinion;
            _transform = transform;
        }

        /// <summary>
        /// Both timers start at 0, so the first Run after time begins picks an attack position at
        /// once.
        /// </summary>
        float _attackPositionSetTime = 0f;
        float _nextAttackPositionTime = 0f;
        Vector3 _attackPosition;

        void _SetAttackPosition()
        {
            BossWeaponEffect_Fortress bwe = _rangedMinion.weaponEffect;
            // Example: arc 90 and distances 5 to 10 give an angle in -45..45 around the boss's
            // forward. With 30° and 8, the point is 8 units out along forward turned 30° about Y.
            float angle = Random.Range(-bwe.minionSpreadArc / 2, bwe.minionSpreadArc / 2);
            float dist = Random.Range(bwe.minionSpreadDistanceMin, bwe.minionSpreadDistanceMax);
            _attackPosition = bwe.transform.position + Quaternion.Euler(0, angle, 0) * bwe.transform.forward * dist;
            _minion.NavAgent.SetDestination(_attackPosition);            
            _minion.NavAgent.stoppingDistance = _rangedMinion.Config.stopDistance;
            _attackPositionSetTime = Time.time;

            // This is a duration counted from _attackPositionSetTime, not an absolute time. The
            // defaults give a new position every 10 to 15 s.
            _nextAttackPositionTime = Random.Range(_rangedMinion.Config.minRepositionTime, _rangedMinion.Config.maxRepositionTime);
        }

        private Vector3[] _ballisticParams = new Vector3[3];
        private Vector3 _delta = Vector3.zero;

        public override void Run()
        {
            base.Run();

            // reposition occasionally at random distances arounds the boss
            if (Time.time - _attackPositionSetTime > _nextAttackPositionTime)
            {
                _SetAttackPosition();
            }

 
            // verify movement state

            float velMag = Mathf.Clamp01(_minion.NavAgent.velocity.magnitude);
            // Speed is clamped to 0..1, and anything below 0.1 counts as stopped. _delta, the boss
            // target minus this minion's position, serves both facing and the range check.
            VectorMath.V3Sub((_rangedMinion.weaponEffect.AvatarState as BossAvatarState).TargetPosition, _transform.position, out _delta);

            // stop and face target if velocity is small enough
            if (velMag < 0.1f)
            {
                _minion.MovementState = false;

                // face target

                Quaternion look = Quaternion.LookRotation(_delta.normalized);
                // Turns 40% of the remaining angle per call and stops within 1°, e.g. 50° to 30°
                // to 18°.
                if (Quaternion.Angle(_transform.rotation, look) > 1f)
                {
                    _transform.rotation = Quaternion.Slerp(_transform.rotation, look, 0.4f);
                }
            }
            else
            {
                _minion.MovementState = true;
            }

            // then verify attack if target is within range

            float tTime = Time.time;
            // A shot needs all three: the weapon effect allows attacking, the fire interval has
            // passed and the target is closer than attackDistance.
            if (_rangedMinion.CanAttack && 
                tTime - this._lastAttackTime > _rangedMinion.Config.projectileFireInterval &&
                (_delta.magnitude < _rangedMinion.Parameters.attackDistance))
            {                
                this._OnAttack(null);
                this._lastAttackTime = tTime;
            }
        }


        protected override void _OnEventAttack()
        {
            base._OnEventAttack();
            


            Projectile p = _rangedMinion.weaponEffect.projectilePool.Get<Projectile>();

            p.stopOnFirstHit = true;
            // Direct hit damage and rage are zero. The real damage is applied by the flak area in
            // _OnProjectileHit.
            p.DamageTrigger.damage = 0;
            p.DamageTrigger.rage = 0;
            p.DamageTrigger.damageType = DamageType.PrimaryAttack;

            p.DamageTrigger.customData = null;
            p.GetComponent<SphereCollider>().radius = _rangedMinion.Config.projectileRadius;


            // The fire point uses only the z (forward) and y (up) of firePosOffset; x is not used.
            _ballisticParams[0] = _transform.position + (_transform.forward * firePosOffset.z) + (_transform.up * firePosOffset.y);
            // The aim point is the boss's target plus a random point within a sphere of radius
            // projectileSpread. The arc results are written into slots [1] and [2].x of the reused
            // array.
            MotionMath.GetBallisticArc(_ballisticParams[0], _rangedMinion.Config.projectileSpeed,
                (_rangedMinion.weaponEffect.AvatarState as BossAvatarState).TargetPosition + Random.insideUnitSphere * _rangedMinion.Config.projectileSpread,
                _rangedMinion.Config.projectileHeight, out _ballisticParams[1], out _ballisticParams[2].x);

            p.Play(_rangedMinion.weaponEffect.AvatarState.player, _ballisticParams, _OnProjectileHit, 
                (int)_rangedMinion.weaponEffect.projectile, (int)_rangedMinion.weaponEffect.projectileHit);

            _minion.AttackPhase = 0;
        }

        private void _OnProjectileHit( DamageTrigger.CollisionData data )
        {
            // Each hit takes a flak area from the pool at the collision point. It deals the
            // config's damage and projectileRage over projectileFlakRadius for projectileFlakTime,
            // reporting to the weapon effect's damage event.
            var flak = _rangedMinion.weaponEffect.flakPool.Get<WeaponFlakArea>();
            flak.transform.position = data.collisionPoint;
            flak.Setup(
                _rangedMinion.weaponEffect.AvatarState,
                data.collisionPoint,
                (int)_rangedMinion.Config.damage,
                DamageType.PrimaryAttack,
                _rangedMinion.Config.projectileRage,
                _rangedMinion.Config.projectileFlakRadius,
                _rangedMinion.Config.projectileFlakTime, 0, ((FortressRangedMinion)_minion).weaponEffect.OnDamageEvent);

        }
    }
}
