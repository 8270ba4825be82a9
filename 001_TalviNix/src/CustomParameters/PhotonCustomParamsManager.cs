/*
 * Networked version of the custom parameters manager, forwarding to a CustomParamsManager on the
 * same GameObject. SyncParameters serialises every modifiable parameter into the shared
 * _binaryParamsAll and sends the bytes to all clients in a reliable, ordered CustomParamsEvent. A
 * client applies bytes that arrive either through that event or through ParamSyncOverride. In both
 * cases it first seeks parameters, or else reverts each one to its original value, then applies
 * the data and sets _dataReady.
 */
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using TalviNix.CustomParameters;

namespace TalviNix.CustomParameters
{
    public class PhotonCustomParamsManager : GlobalEventListener, ICustomParamsManager
    {
        private CustomParamsManager _paramsManager;
        private BinaryParamList _binaryParamsAll;
        private BinaryParamList _binaryParamsNew;
        private List<BinaryParam> _lastSyncParams;
        private bool _dataReady;

        private byte[] _incomingData;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when this peer is the server and its
        /// parameters are found, or whenever _dataReady is set.
        /// </summary>
        public bool ParamsReady { get => _paramsManager.ParamsReady && BoltNetwork.IsServer || _dataReady; }
        public List<ISerialisedModifiableParam> SerialisedModifiables { get => _paramsManager.SerialisedModifiables; }

        public void SeekParameters()
        {
            _paramsManager.SeekParameters();
            // The server's own values are the source, so finding them is enough for it to count as
            // ready.
            if(BoltNetwork.IsServer)
            {
                _dataReady = true;
            }
        }

        private void Awake()
        {
            if (_paramsManager == null)
            {
                _paramsManager = GetComponent<CustomParamsManager>();
            }
            GameManagers.CustomParams = this;
            _binaryParamsAll = new BinaryParamList();
            _binaryParamsNew = new BinaryParamList();
            // Needs DevConsole.Instance to exist already. Any ConsoleCmd methods on this type
            // become typed commands.
            TalviNix.DevCon.DevConsole.Instance.RegisterProvider(this);
        }

        private void OnDestroy()
        {
            // Only the instance still registered globally clears the slot and removes its console
            // commands.
            if (GameManagers.CustomParams != null && GameManagers.CustomParams.GetHashCode() == GetHashCode())
            {
                GameManagers.CustomParams = null;
                TalviNix.DevCon.DevConsole.Instance.UnregisterProvider(this);
            }
        }

        public bool AddContainer(IModifiableContainer container)
        {
            return _paramsManager.AddContainer(container);
        }

        /// <summary>
        /// Marks the room data dirty, rebuilds the full serialised set from the current parameter
        /// values and broadcasts its bytes.
        /// </summary>
        public void SyncParameters()
        {
            ((PhotonGameRoom)GameManagers.Room).SetRoomDataDirty();
            Debug.Log("Re-sync params");
            _binaryParamsAll.Setup(_paramsManager.SerialisedModifiables, null, true, false);
            var evnt = CustomParamsEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
            evnt.BinaryData = _binaryParamsAll.GetBytes();
            evnt.Send();
        }


        public override void OnEvent(CustomParamsEvent evnt)
        {
            base.OnEvent(evnt);
            // Only clients apply the payload, so the server ignores the event it broadcast.
            if (BoltNetwork.IsClient)
            {
                if (_paramsManager == null)
                {
                    _paramsManager = GetComponent<CustomParamsManager>();
                    
                }
                // If parameters have not been found yet, find them. Otherwise put every parameter
                // back to its original value so the bytes are applied starting from originals.
                if (!_paramsManager.ParamsReady)
                {
                    _paramsManager.SeekParameters();
                }
                else
                {
                    for (int i = _paramsManager.SerialisedModifiables.Count - 1; i >= 0; i--)
                    {
                        _paramsManager.SerialisedModifiables[i].RevertToOriginal();
                    }
                }
                
                _incomingData =  evnt.BinaryData;

                _binaryParamsAll.RefreshFromBytes(_incomingData, _paramsManager.SerialisedModifiables);
                _dataReady = true;
            }
        }

        /// <summary>
        /// Same steps as the client branch of OnEvent, but without the client check and using bytes
        /// passed in directly.
        /// </summary>
        public void ParamSyncOverride(byte[] data)
        {
            if (_paramsManager == null)
            {
                _paramsManager = GetComponent<CustomParamsManager>();

            }
            if (!_paramsManager.ParamsReady)
            {
                _paramsManager.SeekParameters();
            }
            else
            {
                for (int i = _paramsManager.SerialisedModifiables.Count - 1; i >= 0; i--)
                {
                    _paramsManager.SerialisedModifiables[i].RevertToOriginal();
                }
            }

            Debug.Log("SyncOverride has incoming data");

            _binaryParamsAll.RefreshFromBytes(data, _paramsManager.SerialisedModifiables);
            _dataReady = true;
        }

        /// <summary>
        /// Returns the same full serialisation SyncParameters sends, without sending it or marking
        /// the room dirty.
        /// </summary>
        public byte[] GetClientSensitiveSyncData()
        {
            _binaryParamsAll.Setup(_paramsManager.SerialisedModifiables, null, true, false);

            return _binaryParamsAll.GetBytes();
        }
    }
}
