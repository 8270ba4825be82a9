using System;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Relays ongoing collisions at most once a frame: however many physics steps report contact,
    /// OnCollisionStayCallback gets the latest collision once, in the frame's Update.
    /// </summary>
    public class PerFrameTriggerRelay : MonoBehaviour
    {
        public event Action<Collision> OnCollisionStayCallback;

        private Collision _staying;

        private void OnCollisionStay(Collision collision)
        {
            _staying = collision;
        }

        private void Update()
        {
            if (_staying == null)
            {
                return;
            }

            Collision collision = _staying;
            _staying = null;
            OnCollisionStayCallback?.Invoke(collision);
        }

        private void OnDisable()
        {
            _staying = null;
        }
    }
}
