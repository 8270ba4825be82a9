/*
 * A per-type singleton base for game states: each concrete T keeps its own static Instance, set in
 * Awake and cleared in OnDestroy. The static Activate creates the instance through
 * GameStateManager when needed, asks it whether it may activate, and hands it to the manager.
 */
using UnityEngine;

namespace TalviNix.Game
{
    public abstract class GameState<T> : GameState where T : GameState<T>
    {
        public static T Instance { get; private set; }

        public static bool IsActive
        {
            get { return Instance != null && GameStateManager.Instance.ActiveState == Instance; }
        }

        protected virtual void Awake()
        {
            Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }
        
        public static void Activate()
        {
            if (GameStateManager.Instance.IsLocked)
            {
                Debug.LogWarning("Cannot set state, GameStateManager is locked!");
                return;
            }

            bool isNewInstance = false;
            if (Instance == null)
            {
                // Unity runs Awake during instantiation, so Instance is already set by the next
                // line.
                GameStateManager.Instance.CreateInstance<T>();
                isNewInstance = true;
            }
            
            if (!Instance.CanActivate())
            {
                // Only an instance created by this call is destroyed; an existing one is kept.
                if (isNewInstance)
                {
                    Destroy(Instance.gameObject);
                }
                return;
            }
            
            GameStateManager.Instance.Activate(Instance);
        }
        
        public static void Deactivate()
        {
            if (Instance == null)
            {
                Debug.LogErrorFormat("Trying to deactivate game state {0}, but its instance is null", typeof(T));
                return;
            }
            
            GameStateManager.Instance.Deactivate(Instance);
        }
    }
}
