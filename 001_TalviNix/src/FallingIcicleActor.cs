/*
 * Drives one falling icicle from warm-up to removal. The master waits fallDelay, then raises the
 * fall event on the control channel. Each receiver of that event tells its geometry to start the
 * fall animation. The geometry's animation events call back into this actor: Impact starts the
 * shatter sequence, and BeginShatter/EndShatter toggle the _shattered flag. On the master the
 * shatter sequence opens the impact and shatter damage areas for one physics step each. It raises
 * the shatter event in between, and it destroys the actor after the sink delay and sink time.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Control-event ids 6 and 7 are sent through _controlEventsChannel, so they must not collide
    /// with ids used by the base Actor.
    /// </summary>
    public class FallingIcicleActor : Actor
    {
        public const int e_shatter   = 6;
        public const int e_fall      = 7;

        /// <summary>
        /// The Geometry getter picks one of these prefabs at random, by name, when no geometry is
        /// registered for actorId.
        /// </summary>
        public Assets.PrefabAssetReference[] geometries;
        public Assets.DataAssetReference parameters;

        [Header("References")]
        public DamageArea impactDamageTrigger;
        public DamageArea shatterDamageTrigger;
        public GameObject collision;
        
        /// <summary>
        /// Set by the BeginShatter animation event and cleared by EndShatter; _ShatterArcRoutine
        /// waits on it before opening the shatter damage area.
        /// </summary>
        private bool _shattered;
        
        /// <summary>
        /// Kept so that a repeated Impact event stops the previous sequence instead of running two
        /// at once.
        /// </summary>
        Coroutine _shatterRoutine;
        
        public FallingIcicleHazardParams IcicleHazardParams { 
            get; 
            protected set;
        }

        /// <summary>
        /// Resolved lazily on first access and then cached in _geometry; in both branches the
        /// geometry is pointed back at this actor before OnGeometryAcquired runs.
        /// </summary>
        public override ActorGeometry Geometry
        {
            get
            {
                if (_geometry == null)
                {
                    _geometry = ActorGeometry.GetActorGeometryById(actorId);
                    if (_geometry == null)
                    {
                        // Random.Range with int arguments excludes the upper bound, so with 3
                        // prefabs the index is 0, 1 or 2.
                        var str = geometries[UnityEngine.Random.Range(0, geometries.Length)].name;
                        if (!string.IsNullOrEmpty(str))
                        {
                            var obj = ActorGeometry.CreateAndAttachGeometry(str, this);
                            _geometry = obj.GetComponent<ActorGeometry>();
                            _geometry.TargetObject = this;
                            OnGeometryAcquired(_geometry);
                        }
                    }
                    else
                    {
                        _geometry.TargetObject = this;
                        OnGeometryAcquired(_geometry);
                    }

                }

                return _geometry;
            }
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            // Both params fields are read from the hazard entry named after the parameters asset;
            // a non-matching type gives null here.
            IcicleHazardParams = MatchMode.Parameters.GetHazard(parameters.name) as FallingIcicleHazardParams;

            // Damage areas and collision start disabled on every peer, and only _ShatterArcRoutine
            // turns them on.
            shatterDamageTrigger.gameObject.SetActive(false);
            impactDamageTrigger.gameObject.SetActive(false);

            collision.SetActive(false);
            
            // Team and damage settings are applied only on the master, which is the only side that
            // runs the damage sequence.
            if (!isMaster)
                return;

            var teamId = 0;
            // With no owner, or no matching player, the damage areas keep whatever TeamId they
            // already had; the local teamId is not applied.
            if (ownerId != EntityId.Invalid)
            {
                var player = Entity.FindEntityObject<PlayerEntity>(ownerId);
                if (player != null)
                {
                    teamId = player.AvatarState.player.character.RoomPlayer.TeamId;
                    impactDamageTrigger.TeamId = teamId;
                    shatterDamageTrigger.TeamId = teamId;
                }
            }

            // The float damage values are truncated to int, so 100.7 becomes 100.
            impactDamageTrigger.damage = (int)IcicleHazardParams.damage;
            impactDamageTrigger.throwHeroes = IcicleHazardParams.impactThrow;
            impactDamageTrigger.breakShield = IcicleHazardParams.impactShieldBreak;

            shatterDamageTrigger.damage = (int)IcicleHazardParams.shatterDamage;
            shatterDamageTrigger.throwHeroes = IcicleHazardParams.shatterThrow;
            shatterDamageTrigger.breakShield = IcicleHazardParams.shatterShieldBreak;
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            StartCoroutine(_WarmUpRoutine());
        }

        public void OnAnimImpact()
        {
            // On non-master peers the animation still plays, but no damage sequence is started.
            if (!isMaster)
                return;
            
            if (_shatterRoutine != null)
                StopCoroutine(_shatterRoutine);
            
            _shatterRoutine = StartCoroutine(_ShatterArcRoutine());
        }
        
        public void OnAnimShatterStart()
        {
            if (!isMaster)
                return;
            
            _shattered = true;
        }
        
        public void OnAnimShatterEnd()
        {
            if (!isMaster)
                return;
            
            _shattered = false;
        }
        
        /// <summary>
        /// Both cases cast Geometry to FallingIcicleGeometry, so the prefabs in geometries must
        /// carry that component.
        /// </summary>
        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            
            switch (eventId)
            {
                case e_shatter:
                    ((FallingIcicleGeometry)Geometry).Shatter();
                    break;
                case e_fall:
                    ((FallingIcicleGeometry)Geometry).BaginFall();
                    break;
            }
        }

        /// <summary>
        /// Runs once on the master: after fallDelay (2 s by default) it broadcasts the fall event
        /// that starts the animation.
        /// </summary>
        private IEnumerator _WarmUpRoutine()
        {
            yield return new WaitForSeconds(IcicleHazardParams.fallDelay);
            
            _controlEventsChannel.TriggerEvent(e_fall);
            
            yield return null;
        }
        
        /// <summary>
        /// Impact and shatter damage each stay live for a single physics step, which gives the
        /// trigger volumes one chance to register overlaps.
        /// </summary>
        private IEnumerator _ShatterArcRoutine()
        {
            collision.SetActive(true);
            impactDamageTrigger.gameObject.SetActive(true);

            // Trigger impact on the next frame step
            yield return new WaitForFixedUpdate();
            
            impactDamageTrigger.gameObject.SetActive(false);

            // Waits shatterDelay after the impact step before broadcasting the shatter event.
            yield return new WaitForSeconds(IcicleHazardParams.shatterDelay);
            
            _controlEventsChannel.TriggerEvent(e_shatter);
            
            // Blocks until the geometry's BeginShatter animation event has set _shattered on this
            // master.
            yield return new WaitUntil(() => _shattered == true);
            
            shatterDamageTrigger.gameObject.SetActive(true);
            
            // Trigger shatter on the next frame step
            yield return new WaitForFixedUpdate();
            
            shatterDamageTrigger.gameObject.SetActive(false);
            
            // With the defaults (2 + 1) the actor is destroyed 3 s after the shatter damage step.
            yield return new WaitForSeconds(IcicleHazardParams.sinkDelay + IcicleHazardParams.sinkTime);
            
            GameManagers.Actors.Destroy(gameObject);
        }
    }
}
