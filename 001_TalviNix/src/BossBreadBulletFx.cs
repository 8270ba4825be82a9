/*
 * A pooled visual projectile. On first wake it spawns one randomly chosen prefab as a child and
 * picks a random spin. Each play then moves it in a straight line from a start point at a fixed
 * velocity until a stop request ends the run. The fx manager drives it through PlayFx and StopFx,
 * and the pool checks IsAvailable, which turns true only once a run has finished and the object is
 * hidden again.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossBreadBulletFx : MonoBehaviour, IPoolable, IGameFx
    {
        [Header("Projectile variations")] 
        public GameObject[] projectilePrefabs;
        public Vector3 projectileScale = Vector3.one;
        
        public float AliveTimeOverride
        {
            get
            {
                return -1f;
            }
        }
        
        private bool _available;
        
        private Transform _transform;
        private bool _stop;
        private Transform _projectileTransform;
        private Vector3 _projectileRotation;

        private void Awake()
        {
            if (_transform == null)
            {
                _transform = transform;
            }

            if (_projectileTransform == null)
            {
                GameObject obj = Instantiate(projectilePrefabs[UnityEngine.Random.Range(0, projectilePrefabs.Length)]);
                _projectileTransform = obj.transform;
                _projectileTransform.SetParent(transform);
                _projectileTransform.Defaults(true, true, true);
                _projectileTransform.localScale = projectileScale;
                // Integer Random.Range excludes its upper bound, so each axis spins at a whole
                // number of degrees per second from -45 to 44.
                _projectileRotation = new Vector3(UnityEngine.Random.Range(-45, 45), UnityEngine.Random.Range(-45, 45), UnityEngine.Random.Range(-45, 45   ));
            }
        }

        bool IGameFx.PlayFx(GameFxManager.PlayFxData fxData)
        {
            _transform.gameObject.SetActive(true);
            // The first two data vectors are taken as the start position and the velocity, in that
            // order.
            StartCoroutine(FxRoutine(fxData.data[0], fxData.data[1]));
            return true;
        }
        
        bool IGameFx.StopFx(GameFxManager.StopFxData fxData)
        {
            // A stop is recorded only while a run is in progress; the loop notices it after its
            // next frame and then hides the object.
            if (!_available)
            {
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

        private IEnumerator FxRoutine(Vector3 gunPos, Vector3 velocity)
        {
            _available = false;
            _transform.gameObject.SetActive(true);
            _transform.position = gunPos;
            do
            {
                yield return null;
                _transform.position += velocity * Time.deltaTime;
                _projectileTransform.Rotate(_projectileRotation * Time.deltaTime);
            } while (!_stop);
            _stop = false;
            _transform.gameObject.SetActive(false);
            _available = true;
        }
    }
}
