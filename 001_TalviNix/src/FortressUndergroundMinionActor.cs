/*
 * Controls an underground minion of the fortress boss. On the master it loads parameters, hooks
 * damage, and runs a spawn timeline. That timeline turns on the bite and damage receiver, turns
 * the bite off, then fires spit projectiles at an interval until hit points run out and the actor
 * is destroyed. The synergy attack casts a line toward every other registered minion and fires a
 * projectile at either the blocking hit point or that minion. Each spit or synergy attack
 * broadcasts a control event, and peers pass the received events to the geometry for animations,
 * cannon growth and the lifebar. A static set shared by all minions supplies the synergy targets
 * and the spawn-spacing check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
    public class FortressUndergroundMinionActor: TargetableActor
    {
        [Header("References")]
        public DamageTrigger biteDamageTrigger;
        public DamageReceiver damageReceiver;
        public ActorAttackTarget attackTarget;
        public Rigidbody rb;

        public ObjectPool spitProjectilePool;

        public Transform synergyRayOrigin;
        public ObjectPool synergyProjectilePool;

        [Header("Parameters")]
        public TalviNix.Assets.DataAssetReference parameters;
        public LayerMask synergyObstacleLayers;

        public GameFxAssetReference spit, spitHit;
        public GameFxAssetReference synergyAttack, synergyAttackHit;

        /// <summary>
        /// Ids sent over the control channel; _OnControlEvent maps each one to a geometry
        /// animation.
        /// </summary>
        private const ushort e_spitAttack = 10;
        private const ushort e_synergyAttack = 11;

        private const ushort e_respawn = 12;
        private const ushort e_death = 13;
        private const ushort e_cannonGrowthLevel = 14;
        private const ushort e_despawn = 15;

        /// <summary>
        /// Shared by every instance. OnStartSlave adds a minion on the master or when the boss
        /// player is the controller, and OnDestroy removes it on the master or when the boss avatar
        /// state is the controller.
        /// </summary>
        private static HashSet<FortressUndergroundMinionActor> _synergyMinions;

        private FortressUndergroundMinionGeometry _minionGeo;
        private FortressUndergroundMinionParameters _minionParams;
        private BossWeaponEffect _bossWepEff;

        private BossController _bossController;
        private Coroutine _synergyAttackRoutine;

        public float spawnTime = 0.5f;
        public float biteAttackTime = 0.3f;

        /// <summary>
        /// Reused for each synergy attack and cleared at its start.
        /// </summary>
        private List<Vector3> _successfulSynergyTargets;
        /// <summary>
        /// Static, so each minion's OnStartSlave overwrites it with the square of its
        /// minSpawnDistance, for example 4 gives 16.
        /// </summary>
        private static float _minSpawnRadiusSquared;

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            _successfulSynergyTargets = new List<Vector3>();

            // Parameters are looked up by the asset's name.
            _minionParams = MatchMode.Parameters.GetMinion(parameters.name) as FortressUndergroundMinionParameters;
            _minionGeo = Geometry as FortressUndergroundMinionGeometry;
            _bossController = BossController.instance;
            // Effect of the boss's current weapon; every projectile this minion fires reports its
            // damage events to it.
            _bossWepEff = PlayerEntity.bossPlayer.AvatarState.ItemEffects[PlayerEntity.bossPlayer.AvatarState.avatar.Weapon.id] as BossWeaponEffect;
            // The cast to int truncates, so 12.7 becomes 12.
            biteDamageTrigger.damage = (int)_minionParams.damage;

            damageReceiver.OnDamageReceivedCallback += DamageReceiver_OnDamageReceivedCallback;
            damageReceiver.OnModifierAddedCallback += _AddModifierHandler;

            StartCoroutine(_SpawnRoutine());
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();

            // Fetched only if still unset, so this works whether or not OnStartMaster has run.
            if (_minionGeo == null) _minionGeo = Geometry as FortressUndergroundMinionGeometry;
            if (_minionParams == null) _minionParams = MatchMode.Parameters.GetMinion(parameters.name) as FortressUndergroundMinionParameters;

            _minSpawnRadiusSquared = _minionParams.minSpawnDistance * _minionParams.minSpawnDistance;

            // The bite and the receiver start off on every peer; on the master, the spawn routine
            // turns them on later.
            biteDamageTrigger.gameObject.SetActive(false);
            damageReceiver.gameObject.SetActive(false);

            if (isMaster || PlayerEntity.bossPlayer.isController)
            {
                if (_synergyMinions == null) _synergyMinions = new HashSet<FortressUndergroundMinionActor>();
                _synergyMinions.Add(this);
            }

            // The target position is read once here; the geometry turns toward it every frame
            // after that.
            _minionGeo.TrackTargetPosition((PlayerEntity.bossPlayer.AvatarState as BossAvatarState).TargetPosition);
        }

        /// <summary>
        /// Applies the full damage with no clamp and reports all of it as applied.
        /// </summary>
        private float DamageReceiver_OnDamageReceivedCallback(EntityId attackerId, float damage, DamageType type, HeroRageLevel heroRageLevel)
        {
            GeometryDamageReceived(EntityId.Invalid);
            HitPoints -= damage;
            return damage;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch(eventId)
            {
                case e_hitPoints: 
                {
                    var finalData = data as FloatEventData;
                    if (data == null) return;
                    // Lifebar fraction is the received value over the parameter hit points, for
                    // example 30/120 = 0.25.
                    _minionGeo.UpdateLifebar(finalData.value/_minionParams.hitpoints); 
                    break;
                }

                case e_spitAttack: _minionGeo.PlayCannonShoot(); break;
                case e_synergyAttack: _minionGeo.PlaySynergyAttack(); break;

                case e_death: _minionGeo.PlayCannonDeath(); break;
                case e_respawn: _minionGeo.PlaySpawn(); break;
                case e_despawn: _minionGeo.PlayDespawn(); break;

                case e_cannonGrowthLevel:
                {
                    var finalData = data as FloatEventData;
                    // A speed of 99 units per second makes the cannon scale reach its target
                    // almost at once.
                    _minionGeo.PlayCannonGrowth(finalData.value, 99.0f);
                    break;
                }
            }
        }

        IEnumerator _SpawnRoutine()
        {
            // With spawnTime 0.5, the receiver and bite turn on at 0.5 s, the bite turns off at
            // 1.0 s, and the first spit comes startSpitWaitTime plus spitInterval later.
            yield return new WaitForSeconds(spawnTime);

            biteDamageTrigger.gameObject.SetActive(true);
            damageReceiver.gameObject.SetActive(true);
            yield return new WaitForSeconds(spawnTime);

            biteDamageTrigger.gameObject.SetActive(false);
            yield return new WaitForSeconds(_minionParams.startSpitWaitTime);

            // Counts down by frame time; after a shot it resets to the full interval, and any
            // overshoot is dropped.
            var timeout = _minionParams.spitInterval;
            // Once hit points reach zero or below, the loop ends and the actor is destroyed with
            // no delay.
            while (_hitPoints > 0)
            {
                timeout -= Time.deltaTime;
                if (timeout <= 0)
                {
                    _ShootSpitProjectile();
                    timeout = _minionParams.spitInterval;

                    // Each spit also broadcasts the spit animation trigger to all peers.
                    _controlEventsChannel.TriggerEvent(e_spitAttack, null, -1);
                }

                yield return null;
            }

            DestroyActor(0.0f);
        }

        IEnumerator _SynergyRoutine()
        {
            _controlEventsChannel.TriggerEvent(e_synergyAttack, null, -1);

            _successfulSynergyTargets.Clear();

            // A minion skips itself and null entries, so with three registered minions each
            // synergy attack fires two projectiles.
            foreach(var maw in _synergyMinions)
            {
                if (maw == null)
                    continue;
                if (maw == this)
                    continue;

                // If something on the obstacle layers blocks the line, the target is the hit
                // point, moved to this minion's height; otherwise it is the other minion's
                // position.
                if(Physics.Linecast(synergyRayOrigin.position, maw.synergyRayOrigin.position, out var hit, synergyObstacleLayers))
                {
                    _successfulSynergyTargets.Add(hit.point.WithY(transform.position.y));
                }
                else
                {
                    _successfulSynergyTargets.Add(maw.transform.position);
                }
            }

            yield return null;

            // Fires one projectile per frame, starting with the last target collected.
            for(var i = _successfulSynergyTargets.Count-1; i>= 0; i-- )
            {
                _ShootSynergyProjectile(_successfulSynergyTargets[i]);
                yield return null;
            }
        }

        protected void _ShootSpitProjectile()
        {
            var projectile = spitProjectilePool.Get<Projectile>();

            projectile.DamageTrigger.damage = (int)_minionParams.spitDamage;
            projectile.DamageTrigger.rage = 0;
            projectile.DamageTrigger.Owner = ownerId;
            projectile.DamageTrigger.TeamId = _actorAttackTarget.GetTeamId();
            projectile.DamageTrigger.damageType = DamageType.Minion;
            // The boss weapon effect receives each projectile's damage events.
            projectile.DamageTrigger.DamageEvent += _bossWepEff.OnDamageEvent;

            // Flies straight along the fire point's forward direction at spitVelocity.
            var velocity = _minionGeo.GetFirePoint().forward * _minionParams.spitVelocity;
            projectile.Play(null, new Vector3[] { _minionGeo.GetFirePoint().position, velocity }, null,
                (int)spit, (int)spitHit, null);
        }

        protected void _ShootSynergyProjectile(Vector3 target)
        {
            var projectile = synergyProjectilePool.Get<Projectile>();

            projectile.DamageTrigger.damage = (int)_minionParams.synergyDamage;
            projectile.DamageTrigger.rage = 0;
            projectile.DamageTrigger.Owner = ownerId;
            projectile.DamageTrigger.TeamId = _actorAttackTarget.GetTeamId();
            projectile.DamageTrigger.damageType = DamageType.PrimaryAttack;
            projectile.DamageTrigger.DamageEvent += _bossWepEff.OnDamageEvent;

            // The first vector's x carries the travel time, so 20 units at velocity 10 gives 2 s.
            var distance = VectorMath.V3DeltaMagnitude(target, transform.position);
            projectile.Play(null, new Vector3[] { new Vector3(distance / _minionParams.synergyVelocity, 0, 0), transform.position, target }, null, (int)synergyAttack, (int)synergyAttackHit, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (isMaster || BossAvatar.instance.AvatarState.isController)
                _synergyMinions.Remove(this); 
        }

        public void RespawnMinionAtPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void ActivateSynergyAttack()
        {
            // Starting again cancels any synergy attack still firing.
            if (_synergyAttackRoutine != null)
                StopCoroutine(_synergyAttackRoutine);

            _synergyAttackRoutine = StartCoroutine(_SynergyRoutine());
        }

        /// <summary>
        /// Returns false if any registered minion is closer than the minimum spawn distance, and
        /// true if the set was never created. With a minimum of 4, a minion 3 away gives 9 &lt; 16,
        /// so the result is false.
        /// </summary>
        public static bool CheckValidSpawnDistance(Vector3 position)
        {
            if (_synergyMinions == null)
                return true;

            foreach(var m in _synergyMinions)
            {
                if (VectorMath.V3DeltaSqrMagnitude(position, m.transform.position) < _minSpawnRadiusSquared)
                    return false;
            }

            return true;
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
            // Removes the handlers that OnStartMaster added.
            damageReceiver.OnDamageReceivedCallback -= DamageReceiver_OnDamageReceivedCallback;
            damageReceiver.OnModifierAddedCallback -= _AddModifierHandler;

        }
    }
}
