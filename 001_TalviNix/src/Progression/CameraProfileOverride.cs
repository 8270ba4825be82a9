/*
 * A trigger volume that registers itself with HallsOfFavorCamera.Instance as an override while a
 * collider tagged HoVCameraman is inside it. It removes itself when that collider leaves.
 */
using UnityEngine;

namespace TalviNix.Progression
{
    public class CameraProfileOverride : MonoBehaviour
    {
        public Transform lookRotationOverride;
        public CameramanProfile cameramanProfile;
		[Range(0, 1)]
		public float weight = 1.0f;

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("HoVCameraman"))
            {
                HallsOfFavorCamera.Instance.AddOverride(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("HoVCameraman"))
            {
                HallsOfFavorCamera.Instance.RemoveProfile(this);
            }
        }

        void OnDrawGizmosSelected()
        {
            // Blue plus red sums to magenta; the line runs from this volume to the look-rotation
            // target.
            Gizmos.color = Color.blue + Color.red;
            if (lookRotationOverride)
            {
                Gizmos.DrawLine(transform.position, lookRotationOverride.position);
            }
        }
    }
}
