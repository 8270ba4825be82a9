/*
 * Turns single-finger taps into touch callbacks. Each frame, when exactly one touch has just
 * begun, a ray from the game camera through that point is cast up to 200 units against the
 * touchable layer. The ITouchable on the hit object then receives OnTouch.
 */
using UnityEngine;

namespace TalviNix
{
    public class TouchInteraction : MonoBehaviour
    {
        public Camera cam;

        private Ray ray;
        private RaycastHit hit;

        void Start()
        {
            // Overrides any camera set in the Inspector with the game camera.
            cam = GameCamera.instance.Cam;
        }

        void Update()
        {
            bool raycast = false;
            // Multi-touch, and touches that moved or are held, are ignored.
            if (UnityEngine.Input.touchCount == 1)
            {
                var touch = UnityEngine.Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    ray = cam.ScreenPointToRay(UnityEngine.Input.GetTouch(0).position);
                    raycast = true;
                }
            }

            if (raycast && Physics.Raycast(ray, out hit, 200.0f, 1 << PhysicsUtils.c_layer_Touchable))
            {
                // RaycastHit.transform is the rigidbody's object when the hit collider belongs to
                // one, so the interface is looked up there.
                ITouchable touchable = hit.transform.GetComponent<ITouchable>();
                if (touchable != null)
                {
                    touchable.OnTouch();
                }
                else
                {
                    // An object on the touchable layer without ITouchable is reported as an error
                    // instead of being ignored.
                    Debug.LogError("Touched gameObject (" + hit.transform.name + ") on the 'Touchable' layer doesn't implement the DroneITouchable interface!");
                }
            }
        }
    }
}
