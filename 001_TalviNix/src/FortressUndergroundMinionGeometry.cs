/*
 * Shows an underground minion: it sets animation triggers, fills the lifebar, and updates the
 * cannon every frame in LateUpdate. Each frame it moves the cannon body's scale toward a uniform
 * target at the growth speed and turns the cannon root, around the vertical axis only, toward a
 * tracked point at 90 degrees per second.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressUndergroundMinionGeometry: ActorGeometry
    {
        /// <summary>
        /// Squared-distance threshold, so scaling stops once the scale is within 0.1 of the target.
        /// </summary>
        private const float c_minCannonGrowthSqDelta = 0.01f;

        [Header("References")]
        public Lifebar lifeBar;
        public Transform firePoint;
        public GameObject geoRoot;

        public Transform cannonBodyTransform;
        public Transform cannonRootTransform;

        public Animator mawAnim;
        public Animator cannonAnim;

        [Header("Parameters")]
        public float minCannonScale = 0.01f;
        public float maxCannonScale = 1.0f;

        private float _cannonGrowingSpeed = 1.0f;
        private float _cannonGrowingTarget = 1.0f;
        private float _trackingSpeed = 90.0f;
        private Vector3 _target;

        public void PlaySpawn()
        {
            mawAnim.SetTrigger("MawSpawn");
            mawAnim.SetTrigger("CannonSpawn");
        }

        public void PlayDespawn()
        {
            mawAnim.SetTrigger("MawDespawn");
            mawAnim.SetTrigger("CannonDespawn");
        }

        public void PlayCannonDeath()
        {
            mawAnim.SetTrigger("MawDeath");
            mawAnim.SetTrigger("CannonDeath");
        }

        public void PlayCannonShoot()
        {
            mawAnim.SetTrigger("MawShoot");
            mawAnim.SetTrigger("CannonShoot");
        }

        public void PlaySynergyAttack()
        {
            mawAnim.SetTrigger("MawShoot");
        }

        /// <summary>
        /// The ratio becomes the uniform scale target, reached in LateUpdate at growthSpeed units
        /// per second.
        /// </summary>
        public void PlayCannonGrowth(float ratio, float growthSpeed)
        {
            _cannonGrowingSpeed = growthSpeed;
            _cannonGrowingTarget = ratio;
        }

        public void UpdateLifebar(float ratio)
        {
            if (lifeBar)
                lifeBar.UpdateLevel(ratio);
        }

        public void TrackTargetPosition(Vector3 target)
        {
            _target = target;
        }

        private void LateUpdate()
        {
            var targetScale = Vector3.one * _cannonGrowingTarget;

            // Going from scale 1 to a target of 0.5 gives a squared gap of 0.75, which is above
            // 0.01, so the scale keeps moving.
            if (c_minCannonGrowthSqDelta < VectorMath.V3DeltaSqrMagnitude(cannonBodyTransform.localScale, targetScale))
            {
                cannonBodyTransform.localScale = Vector3.MoveTowards(cannonBodyTransform.localScale, targetScale, _cannonGrowingSpeed * Time.deltaTime);
            }

            // Removing the height component keeps the turn to yaw only; a zero direction is
            // skipped because LookRotation cannot use it.
            var dir = (_target - transform.position).WithY(0);
            if (dir != Vector3.zero)
            {
                var targetRot = Quaternion.LookRotation(dir, Vector3.up);
                // At 90 degrees per second, a half turn takes 2 s.
                cannonRootTransform.rotation = Quaternion.RotateTowards(cannonRootTransform.rotation, targetRot, _trackingSpeed * Time.deltaTime);
            }
        }

        public Transform GetFirePoint()
        {
            return firePoint;
        }
    }
}
