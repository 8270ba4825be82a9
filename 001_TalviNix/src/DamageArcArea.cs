/*
 * Limits a damage area's trigger hits to a cone in front of a sphere collider. A collider on a
 * layer in layerMask gets a probe point: the point on that collider nearest the sphere's centre,
 * clamped onto the sphere. The collider is handed to the base trigger handling only when this
 * probe lies within half of arcRange degrees of the sphere's forward axis.
 */
using UnityEngine;

namespace TalviNix
{
    public class DamageArcArea : DamageArea
    {
        /// <summary>
        /// Full opening angle in degrees. IsInTheCone compares against half of it, so 180 accepts
        /// probes up to 90 degrees off forward.
        /// </summary>
        public float arcRange = 180.0f;
        public SphereCollider sphereCollider;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public override void OnTriggerEnter(Collider other)
        {
            // Layer test: the bit for the other object's layer must be set in the mask. For
            // example, layer 9 needs bit value 512.
            if (((1 << other.gameObject.layer) & (int)layerMask) != 0)
            {
                // Check if the "feeler" is in the detection angle
                if (IsInTheCone(sphereCollider.ClosestPoint(other.ClosestPoint(sphereCollider.transform.position))))
                {
                    base.OnTriggerEnter(other);
                }
            }
        }

        private bool IsInTheCone(Vector3 position)
        {
            // Vector3.Angle measures the angle in 3D and already yields 0 to 180 degrees. With
            // arcRange 90, a probe 50 degrees off forward fails and one at 40 passes.
            if (Mathf.Abs(Vector3.Angle(position - sphereCollider.transform.position, sphereCollider.transform.forward)) <= arcRange * 0.5f)
            {
                return true;
            }
            return false;
        }
    }
}
