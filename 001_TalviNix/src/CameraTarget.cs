/*
 * Marks an object as a camera focus point that exposes its position and height through IGameCam.
 * It registers with GameCamera.instance once one exists.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix
{
    public class CameraTarget : MonoBehaviour, IGameCam
    {
        public float height;

        public Vector3 Position
        {
            get { return transform.position; }
        }

        public float Height
        {
            get { return height; }
        }

        void Start()
        {
            StartCoroutine(_WaitForCamera());
        }

        IEnumerator _WaitForCamera()
        {
            // WaitWhile rechecks every frame, so registration still happens if the camera wakes
            // after this Start.
            yield return new WaitWhile(() => GameCamera.instance == null);
            GameCamera.instance.AddTarget(this);
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;
            // The sphere's radius shows the Height value used as the focus height.
            Gizmos.DrawWireSphere(transform.position, height);
        }
    }
}
