/*
 * Runs its whole action list once, in Start, after this object's Awake.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class StartInitiator : ActionInitiator
    {
        private void Start()
        {
            Run();
        }
    }
}
