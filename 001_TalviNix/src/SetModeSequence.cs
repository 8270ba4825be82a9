/*
 * While enabled, registers sequenceComponent as the game sequence for one match state. On disable
 * it removes it if a match manager still exists, and a component that does not implement
 * IGameSequence is passed as null.
 */
using UnityEngine;

namespace TalviNix
{
    public class SetModeSequence : MonoBehaviour
    {
        public MonoBehaviour sequenceComponent;
        public MatchManager.State state;

        private void OnEnable()
        {
            GameManagers.Match.Mode.AddStateSequence(state, sequenceComponent as IGameSequence);
        }

        private void OnDisable()
        {
            if (GameManagers.Match != null)
            {
                GameManagers.Match.Mode.RemoveStateSequence(state, sequenceComponent as IGameSequence);
            }
        }
    }
}
