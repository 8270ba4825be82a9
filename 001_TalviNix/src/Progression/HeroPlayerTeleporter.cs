/*
 * Moves the hero and the camera to a target transform, each after its own delay, with the hero
 * controller and camera disabled in between. TeleportPlayer starts _TeleportRoutine, which fires
 * onTeleportStart and launches the character and camera warps in parallel. Each warp clears its
 * own flag, and when both flags are clear the controller and camera are re-enabled. The flags are
 * static, so a teleport in progress blocks every teleporter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix.Progression {
    /// <summary>
    /// Hero and camera are teleported to this position.
    /// </summary>
    public class HeroPlayerTeleporter : MonoBehaviour {
        public float cameraWarpDelay = 0.3f;
        private static bool _camTele;
        private static bool _charTele;

        /// <summary>
        /// True from the TeleportPlayer call until both warps have finished.
        /// </summary>
        public static bool _IsTeleporting => _camTele || _charTele;

        // Fields
        [Header("References")]
        public Transform teleportPoint;

        [Header("Events")]
        public UnityEvent onTeleportStart;

        [Header("Parameters")]
        public float playerWarpDelay;

        // Methods
        /// <summary>
        /// Teleports player and camera to initial request
        /// </summary>
        public void TeleportPlayer() {
            if (_IsTeleporting) {
                return;
            }

            if (teleportPoint) {
                TeleportPlayer(teleportPoint);
            } else {
                // Without a teleportPoint, the teleporter's own transform is the target.
                TeleportPlayer(transform);
            }
        }

        public void TeleportPlayer(Transform transform) {
            if (_IsTeleporting) {
                return;
            }

            // The flags are set before the routine starts, so a second call in the same frame is
            // refused.
            _camTele = true;
            _charTele = true;
            StartCoroutine(_TeleportRoutine(transform));
        }

        private IEnumerator _TeleportRoutine(Transform transform) {
            if (transform == null) {
                _camTele = false;
                _charTele = false;
                Debug.LogError("Teleport location is null");
                // Stopping all coroutines on this component ends this routine at the following
                // yield, so nothing is warped.
                StopAllCoroutines();
                yield return null;
            }
            if (HallsOfFavorCamera.Instance) {
                HallsOfFavorCamera.Instance.enabled = false;
            }

            if (HallsOfFavorController.Instance) {
                HallsOfFavorController.Instance.enabled = false;
            }
            _camTele = true;
            _charTele = true;
            onTeleportStart.Invoke();
            StartCoroutine(_CharWarp(transform.position, transform.rotation));
            StartCoroutine(_CamWarp(transform.position, transform.rotation));
        }

        private IEnumerator _CharWarp(Vector3 pos, Quaternion rot) {
            // The character waits playerWarpDelay and the camera waits cameraWarpDelay (0.3 s by
            // default); the two run independently.
            yield return new WaitForSeconds(playerWarpDelay);
            if ( HallsOfFavorController.Instance ) {
                HallsOfFavorController.Instance.Warp(pos, rot);
            }

            // Controls stay off for one physics step and one more frame after the warp.
            yield return new WaitForFixedUpdate();
            yield return null;

            _charTele = false;
            // Whichever warp finishes last re-enables the camera and controller; the first one
            // only clears its flag.
            if (!_IsTeleporting) {
                if (HallsOfFavorCamera.Instance) {
                    HallsOfFavorCamera.Instance.enabled = true;
                }

                if (HallsOfFavorController.Instance) {
                    HallsOfFavorController.Instance.enabled = true;
                }
            }
        }

        private IEnumerator _CamWarp(Vector3 pos, Quaternion rot) {
            yield return new WaitForSeconds(cameraWarpDelay);
            if (HallsOfFavorCamera.Instance ) {
                HallsOfFavorCamera.Instance.Warp(pos, rot);
            }

            yield return new WaitForFixedUpdate();
            yield return null;

            _camTele = false;
            if (!_IsTeleporting) {
                if (HallsOfFavorCamera.Instance) {
                    HallsOfFavorCamera.Instance.enabled = true;
                }

                if (HallsOfFavorController.Instance) {
                    HallsOfFavorController.Instance.enabled = true;
                }
            }
        }
    }
}
