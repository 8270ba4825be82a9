/*
 * Runs its whole action list once, when Unity calls Awake.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class AwakeInitiator : ActionInitiator
    {
        private void Awake()
        {
            Run();
        }
    }
}
