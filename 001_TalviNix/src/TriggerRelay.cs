using System;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Passes the trigger and collision messages of its own collider on to whoever listens, so a
    /// component elsewhere can react to this collider.
    /// </summary>
    public class TriggerRelay : MonoBehaviour
    {
        public event Action<Collider> OnTriggerEnterCallback;
        public event Action<Collider> OnTriggerExitCallback;
        public event Action<Collision> OnCollisionEnterCallback;

        private void OnTriggerEnter(Collider other)
        {
            OnTriggerEnterCallback?.Invoke(other);
        }

        private void OnTriggerExit(Collider other)
        {
            OnTriggerExitCallback?.Invoke(other);
        }

        private void OnCollisionEnter(Collision collision)
        {
            OnCollisionEnterCallback?.Invoke(collision);
        }
    }
}
