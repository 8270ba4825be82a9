/*
 * On each client, finds a scene object by name and copies this networked object's position and
 * rotation onto it every frame. The UNet serialization overrides write and read nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace TalviNix
{
    public class SharedNetworkTransform : NetworkBehaviour
    {
        public string _clientTransformName;

        private Transform _clientTransform;

        public override void OnStartServer()
        {
            base.OnStartServer();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // GameObject.Find searches only active objects, so the target must be active when the
            // client starts.
            GameObject obj = GameObject.Find(_clientTransformName);
            if (obj)
            {
                _clientTransform = obj.transform;

                StartCoroutine(SyncTransformRoutine());
            }
            else
            {
                Debug.LogError("Couldn't find client's target transform with name <" + _clientTransformName + ">");
            }


        }

        private IEnumerator SyncTransformRoutine()
        {
            // The loop ends once the target is destroyed, since Unity's null check then fails; the
            // coroutine also stops if this object is disabled or destroyed.
            while (_clientTransform != null)
            {
                _clientTransform.position = transform.position;
                _clientTransform.rotation = transform.rotation;

                yield return null;
            }
        }

        #region Unet Network Behaviour Implementations
        private void UNetVersion()
        {
        }
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return default;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
        #endregion
    }
}
