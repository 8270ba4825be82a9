/*
 * Base component for game states: each state is ready and can be activated by default, and
 * subclasses must supply the activation and deactivation handling.
 */
using UnityEngine;

namespace TalviNix.Game
{
    public abstract class GameState : MonoBehaviour
    {
        public bool IsReady { get; protected set; } = true;

        public virtual bool CanActivate()
        {
            return true;
        }

        public abstract void OnActivate();

        public abstract void OnDeactivate();
    }
}
