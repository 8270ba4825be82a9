/*
 * Drives a pooled homing projectile effect. PlayFx takes a start point, a target and optional
 * speed, turn rate and scale, then starts a coroutine that moves the object forward and steers it
 * toward the target each frame until StopFx raises a stop flag. After stopping, the coroutine
 * waits for the trail and particles to finish, hides the object and marks it available again.
 * _available stays false for the whole run, which is what IsAvailable reports to the pool.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossDiceBulletFx : MonoBehaviour, IGameFx, IPoolable
    {
        public Transform geometry;
        public TrailRenderer trail;
        public ParticleSystem particles;

        public float speed;
        public float turnDegrees;
        public float AliveTimeOverride => -1;

        private bool _available;
        private Transform _transform;
        private bool _stop;

        private void Awake()
        {
            if (_transform == null)
            {
                _transform = transform;
            }
        }

        bool IGameFx.PlayFx(GameFxManager.PlayFxData fxData)
        {
            Vector3 from = fxData.data[0];
            Vector3 to = fxData.data[1];
            // A third vector packs speed in x, turn rate in degrees per second in y and uniform
            // geometry scale in z; without it the current field values are kept.
            if (fxData.data.Length > 2)
            {
                Vector3 extra = fxData.data[2];
                speed = extra.x;
                turnDegrees = extra.y;
                float scale = extra.z;
                geometry.localScale = new Vector3(scale, scale, scale);
            }
            _transform.position = from;
            gameObject.SetActive(true);
            StartCoroutine(_FxRoutine(from, to));
            return true;
        }

        bool IGameFx.StopFx(GameFxManager.StopFxData fxData)
        {
            if (!_available)
            {
                // The stop flag is only set while a run is in progress, so a stop sent to an idle
                // instance cannot end its next flight early.
                _stop = true;
            }
            return true;
        }

        bool IGameFx.Command(GameFxManager.CommandFxData data)
        {
            return true;
        }

        bool IPoolable.IsAvailable()
        {
            return _available;
        }

        private IEnumerator _FxRoutine(Vector3 pos, Vector3 target)
        {
            _available = false;
            _transform.position = pos;
            _transform.rotation = Quaternion.LookRotation(Vector3.up);
            if (trail)
            {
                trail.Clear();
            }
            if (particles)
            {
                particles.Play(true);
            }
            // The loop yields before moving and checks the flag only after each move, so every run
            // moves at least one frame.
            do
            {
                yield return null;
                _transform.position += _transform.forward * speed * Time.deltaTime;
                // The turn per frame is capped at turnDegrees times deltaTime; at 90 degrees per
                // second and a 0.02 s frame it turns at most 1.8 degrees, so the path curves
                // instead of snapping to the target.
                _transform.rotation = Quaternion.RotateTowards(_transform.rotation, Quaternion.LookRotation(target - _transform.position), turnDegrees * Time.deltaTime);
            }
            while (!_stop);
            // The flag is cleared here so the next play doesn't stop after its first frame.
            _stop = false;

            if (trail)
            {
                yield return new WaitForSeconds(trail.time + 0.01f);
            }
            if (particles)
            {
                particles.Stop(true);
                while (particles.IsAlive(true)) { yield return null; }
            }

            gameObject.SetActive(false);
            // Availability is restored last so the pool can't reuse the object while its trail or
            // particles are still fading.
            _available = true;
        }
    }
}
