/*
 * Lowers waypoint scores around the boss. Initialize finds the boss avatar state and caches its
 * transform, weapon and item effect. Each Execute builds a plane through the boss facing away from
 * the agent and subtracts penalties from each waypoint's existing score. The penalties are for
 * lying in the primary or secondary damage area, inside the boss footprint, or beyond the boss as
 * seen from the agent.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIWaypointScoreBossAreas : AIAction
    {
        [Header("Boss attack distances")]
        public float nearPrimaryAttackScore;
        public float nearSecondaryAttackScore;
        
        [Header("Boss footprint")]
        public float insideFootprintScore;
        public float throughBossScore;

        private HeroController _controller;
        private AvatarState _bossState;
        private BossWeapon _bossWeapon;
        private AvatarItemEffect _bossWeaponEffect;
        private Transform _bossTransform;
        private Plane _bossPlane;
        private Vector3 _v;

        public override void Initialize(AIAgent agent)
        {
            base.Initialize(agent);
            if (agent.Owner)
                _controller = agent.Owner.GetComponent<HeroController>();

            // The exact type test means a subclass of BossAvatarState is not matched; only the
            // first exact match is used.
            _bossState = AvatarState.Instances.Find(s => s.GetType() == typeof(BossAvatarState));
            if (_bossState)
            {
                _bossTransform = _bossState.transform;
                _bossWeapon = _bossState.avatar.Weapon as BossWeapon;
                _bossWeaponEffect = AvatarItemEffect.Instances.Find(e => e.AvatarState == _bossState);
            }

            _bossPlane = new Plane();
            _v = Vector3.zero;
        }

        public override void Execute()
        {
            base.Execute();
            
            // Nothing is scored without a controller, a waypoint set or a boss, so waypoints keep
            // their earlier scores and active state.
            if (_controller == null || _agent == null || _agent.waypointSet == null || _bossState == null) return;

            // get boss data
            Vector3 targetPos = _bossWeapon != null ? _bossWeapon.GetTarget() : Vector3.zero;

            // The plane's normal points from the agent towards the boss, and the plane passes
            // through the boss. With the agent at the origin and the boss at z 10, a waypoint at z
            // 15 lies on the far side and one at z 5 on the agent's side.
            VectorMath.V3Sub(_bossTransform.position, _agent.transform.position, out _v);
            _bossPlane.SetNormalAndPosition(_v.normalized, _bossTransform.position);
            
            for (int i = 0; i < _agent.waypointSet.waypoints.Length; ++i)
            {
                AIWaypoint wp = _agent.waypointSet.waypoints[i];

                Vector3 pos = wp.Position;

                wp.active = true;
                if (_bossWeapon != null)
                {
                    // A zero score skips the damage query entirely; a returned distance of exactly
                    // 0 counts as being inside the damage area.
                    if (nearPrimaryAttackScore != 0.0f)
                    {
                        if (_bossWeaponEffect.GetDistanceToDamage(pos, targetPos, DamageType.PrimaryAttack) == 0.0f)
                            wp.score -= nearPrimaryAttackScore;
                    }
                    if (nearSecondaryAttackScore != 0.0f)
                    {
                        if (_bossWeaponEffect.GetDistanceToDamage(pos, targetPos, DamageType.SecondaryAttack) == 0.0f)
                            wp.score -= nearSecondaryAttackScore;
                    }
                }
                
                bool inside;
                _bossState.PlayerCollision.GetDistanceToFootprint(pos, out inside);
                // The through-boss penalty applies only outside the footprint, so the footprint
                // and through-boss penalties never both hit one waypoint.
                if (inside)
                {
                    if (insideFootprintScore != 0.0f)
                        wp.score -= insideFootprintScore;
                }
                else if (throughBossScore != 0.0f && _bossPlane.SameSide(_agent.transform.position, pos) == false)
                {
                    wp.score -= throughBossScore;
                }
            }
        }
    }
}
