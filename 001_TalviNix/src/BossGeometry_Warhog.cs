using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Warhog visuals: the gun's firepoint, the melee weapon bone and the rocket pods of the rage
    /// salvo, whose rockets are hidden when launched and shown again when reloaded.
    /// </summary>
    public class BossGeometry_Warhog : BossGeometry
    {
        [Header("Warhog")]
        public Transform rangedFirepoint;
        public Transform meleeWeaponRoot;

        /// <summary>
        /// The rockets on the pods, in launch order; each one's forward is its launch direction.
        /// </summary>
        public Transform[] rockets;

        protected HeroAttackStateBehavior _attackBeh;

        /// <summary>
        /// The point the boss aims at, as the geometry follows it.
        /// </summary>
        public Vector3 Target => _targetPos;

        public HeroAttackStateBehavior AttackStateBehavior
        {
            get
            {
                if (_attackBeh == null)
                {
                    _attackBeh = animator.GetBehaviour<HeroAttackStateBehavior>();
                }
                return _attackBeh;
            }
        }

        public int GetRocketCount()
        {
            return rockets != null ? rockets.Length : 0;
        }

        /// <summary>
        /// Hides the rocket; an index past the pods wraps round.
        /// </summary>
        public void LaunchRocket(int rocketIdx)
        {
            Transform rocket = _GetRocket(rocketIdx);
            if (rocket)
            {
                rocket.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the rocket and gives where it leaves from and its unit launch direction.
        /// </summary>
        public void LaunchRocket(int rocketIdx, out Vector3 origin, out Vector3 direction)
        {
            Transform rocket = _GetRocket(rocketIdx);
            if (rocket)
            {
                origin = rocket.position;
                direction = rocket.forward;
                rocket.gameObject.SetActive(false);
            }
            else
            {
                origin = rangedFirepoint.position;
                direction = rangedFirepoint.forward;
            }
        }

        public void ReloadRocket(int rocketIdx)
        {
            Transform rocket = _GetRocket(rocketIdx);
            if (rocket)
            {
                rocket.gameObject.SetActive(true);
            }
        }

        private Transform _GetRocket(int rocketIdx)
        {
            int count = GetRocketCount();
            if (count == 0 || rocketIdx < 0)
            {
                return null;
            }
            return rockets[rocketIdx % count];
        }
    }
}
