/*
 * A persistent singleton that owns the one active game state, the pause flag and a lock flag.
 * States call it to be created and switched. Activate deactivates the previous state before
 * activating the new one and raising OnStateChanged. CreateInstance spawns a state object from a
 * prefab held in one of this component's public fields, or from a bare GameObject.
 */
using System;
using UnityEngine;
using System.Reflection;

namespace TalviNix.Game
{
    public class GameStateManager : MonoBehaviour
    {
        private bool _paused;

        public Action<bool> OnGamePaused;
        
        public static GameStateManager Instance { get; set; }

        public bool IsPaused
        {
            get { return _paused; }
            set
            {
                _paused = value;

                // Time scale is frozen only outside online mode, but listeners are told of the
                // pause either way.
                if (GameManagers.ModeManager.IsOnlineMode() == false)
                {
                    Time.timeScale = _paused ? 0 : 1;
                }

                if (OnGamePaused != null)
                {
                    OnGamePaused(_paused);
                }
            }
        }

        public bool IsLocked { get; set; }

        private GameState _activeState;
        public GameState ActiveState
        {
            get { return _activeState; }
        }

        public Action OnStateChanged;

        void Awake()
        {
            DontDestroyOnLoad(this);
            Instance = this;
            _activeState = null;
        }

        void OnDestroy()
        {
            Instance = null;
        }

        public void CreateInstance<T>() where T : GameState
        {
            T prefab = _GetPrefab<T>();
            // Without a prefab, the new GameObject is named after the type and gets T added as its
            // component; either way, the state's own Awake registers it.
            GameObject go = prefab != null ? Instantiate(prefab).gameObject : new GameObject(typeof(T).ToString(), new Type[] { typeof(T) });
            DontDestroyOnLoad(go);
        }

        private T _GetPrefab<T>() where T : GameState
        {
            // DeclaredOnly limits the search to public instance fields declared on the runtime
            // type itself, and the first field holding a T wins.
            FieldInfo[] fieldInfo = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (FieldInfo info in fieldInfo)
            {
                T result = info.GetValue(this) as T;
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public void Activate(GameState state)
        {
            if (state == null || state == _activeState)
            {
                return;
            }
            
            if (_activeState != null)
            {
                Deactivate(_activeState);
            }
            
            Debug.LogWarning("Activating game state: " + state.name);

            _activeState = state;
            _activeState.OnActivate();

            if (OnStateChanged != null)
            {
                OnStateChanged();
            }
        }

        public void Deactivate(GameState state)
        {
            // Does nothing unless state is the active one, and does not raise OnStateChanged.
            if (_activeState == state)
            {
                _activeState.OnDeactivate();
                _activeState = null;
            }
        }
    }
}
