// Stand-in for Rewired.Data.UserDataStore: the base of a component, beside the Rewired InputManager, that saves and loads player maps.
using UnityEngine;

namespace Rewired.Data
{
    public abstract class UserDataStore : MonoBehaviour
    {
        public abstract void Save();
        public abstract void SaveControllerData(int playerId, ControllerType controllerType, int controllerId);
        public abstract void SaveControllerData(ControllerType controllerType, int controllerId);
        public abstract void SavePlayerData(int playerId);
        public abstract void SaveInputBehavior(int playerId, int behaviorId);
        public abstract void Load();
        public abstract void LoadControllerData(int playerId, ControllerType controllerType, int controllerId);
        public abstract void LoadControllerData(ControllerType controllerType, int controllerId);
        public abstract void LoadPlayerData(int playerId);
        public abstract void LoadInputBehavior(int playerId, int behaviorId);

        protected abstract void OnInitialize();
        protected abstract void OnControllerConnected(ControllerStatusChangedEventArgs args);
        protected abstract void OnControllerDisconnected(ControllerStatusChangedEventArgs args);

        internal void InitializeStore()
        {
            OnInitialize();
        }

        internal void ControllerConnected(ControllerStatusChangedEventArgs args)
        {
            OnControllerConnected(args);
        }

        internal void ControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
            OnControllerDisconnected(args);
        }
    }
}
