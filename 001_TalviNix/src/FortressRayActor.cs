/*
 * Drives a rage ray built on a Projectile. Setup must come before Run, since Run reads the stored
 * params and owner state. The first Run while not Active starts the projectile from start to end
 * and sets Active; later Runs only retarget its motion. Deactivate sets Inactive. In the state
 * event, Active shows and plays the fx and registers this transform with the boss geometry for its
 * side; Inactive undoes both. Slave copies strip their physics and damage components and keep only
 * the visuals.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressRayActor : Actor
    {

        /// <summary>
        /// Attached as the trigger's customData in Setup. _OnBulletHit casts the hit data back to
        /// this type to reach the projectile and its hit fx.
        /// </summary>
        private class CollisionData : DamageTrigger.CollisionData
        {
            public Projectile projectile;
            public int hitFx;
        }

        public Projectile Projectile
        {
            get
            {
                // Cached on first access.
                if (_projectile == null)
                    _projectile = GetComponent<Projectile>();
                return _projectile;
            }
        }

        public GameFx fx;
        public GameFxAssetReference hit;
        public bool returnWhenDeactivate;

        Projectile _projectile;
        int _side;
        Transform _transform;
        BossWeaponParams_Fortress _fortressWeaponParams;
        Vector3[] _motionParamsSetup = new Vector3[4];
        Vector3[] _motionParamsUpdate = new Vector3[4];

        BossAvatarState _ownerState;

        protected override void Awake()
        {
            base.Awake();
            _transform = transform;
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            if (!isMaster)
            {
                // destroy all components which are not needed for slave actors
                GameObject.DestroyImmediate(Projectile);
                GameObject.Destroy(GetComponent<DamageTrigger>());
                GameObject.Destroy(GetComponent<MotionBehaviour>());
                GameObject.Destroy(GetComponent<Collider>());
                GameObject.Destroy(GetComponent<Rigidbody>());

                gameObject.SetActive(true);
            }
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
            // Side 0 for negative x, otherwise side 1, including x == 0. For example, x = -3 gives
            // 0 and x = 2 gives 1.
            _side = transform.position.x < 0 ? 0 : 1;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                // Only the state event is handled, and states other than Active and Inactive do
                // nothing here.
                case e_state:
                    switch (_state)
                    {
                        case States.Active:
                            fx.gameObject.SetActive(true);
                            fx.PlayFx();
                            if (BossAvatar.instance)
                                (BossAvatar.instance.Geometry as BossGeometry_Fortress).TrackRageFx(_side, true, _transform);
                            break;

                        case States.Inactive:
                            fx.StopFx();
                            fx.gameObject.SetActive(false);
                            if (BossAvatar.instance)
                                (BossAvatar.instance.Geometry as BossGeometry_Fortress).TrackRageFx(_side, false, null);
                            break;

                    }
                    break;
            }
        }

        public void Setup(BossWeaponParams_Fortress p, AvatarState avatarState)
        {
            _fortressWeaponParams = p;
            _ownerState = avatarState as BossAvatarState;
            // The projectile lives at most 10 s. Since it does not stop on first hit, it keeps
            // going through targets until _OnBulletHit stops it.
            Projectile.maxAlivetime = 10f;
            Projectile.stopOnFirstHit = false;

            CollisionData d = new CollisionData();
            d.hitFx = (int)hit;
            d.projectile = Projectile;

            // Damage comes from rageDamage as the RageAttack type, with rage set to 0.
            Projectile.DamageTrigger.damage = (int)p.rageDamage;
            Projectile.DamageTrigger.rage = 0;
            Projectile.DamageTrigger.damageType = DamageType.RageAttack;

            Projectile.DamageTrigger.customData = d;

            SphereCollider coll = Projectile.GetComponent<SphereCollider>();
            // The width applies only if a SphereCollider is present.
            if(coll)
                coll.radius = p.rageProjectileWidth;

          
        }

        public void Run(Vector3 start, Vector3 end)
        {
            // Setup layout: [0].x is the duration, [0].y is the side, [1] is start, and [2] and
            // [3] are end.
            _motionParamsSetup[0].x = _fortressWeaponParams.rageProjectileTime;
            _motionParamsSetup[0].y = _side;
            _motionParamsSetup[1] = start;
            _motionParamsSetup[2] = end;
            _motionParamsSetup[3] = end;
            _motionParamsSetup[3] = end;

            // Example: the first call plays from start to end and switches to Active. Later calls
            // with a moved end only retarget the running motion.
            if (_state != States.Active)
            {
                transform.position = start;
                
                Projectile.Play(_ownerState.player, _motionParamsSetup, _OnBulletHit, 0, (int)hit);

                State = States.Active;
            }
            else
            {
                // The update layout differs from setup: [0] is start and [1] to [3] are end, with
                // no duration or side.
                _motionParamsUpdate[0] = start;
                _motionParamsUpdate[1] = end;
                _motionParamsUpdate[2] = end;
                _motionParamsUpdate[3] = end;

                Projectile.Motion.UpdateMotion(_motionParamsUpdate);
            }
        }

        public void Deactivate()
        {
            // After this, the next Run starts a fresh Play because the state is no longer Active.
            State = States.Inactive;
        }

        private void _OnBulletHit(DamageTrigger.CollisionData data)
        {
            CollisionData d = data as CollisionData;

            // stop on hard surfaces
            if (data.collider.gameObject.layer == PhysicsUtils.c_layer_Environment || data.collider.gameObject.layer == PhysicsUtils.c_layer_HardWalls )
            {
                d.projectile.Stop();
            }

            GameManagers.Fx.Play(FxTarget.Everyone, GameFxManager.c_InvalidId, d.hitFx,
                        new GameFxManager.PlayFxData(_ownerState.Id, new Vector3[] { d.collisionPoint }));
        }
    }
}
