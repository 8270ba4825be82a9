/*
 * An action that passes Run and Stop on to every action in its list, in array order, so several
 * actions can be started from one place.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class ActionInitiator : Action
    {
        public Action[] actions;

        public override void Run()
        {
            for (int i = 0; i < actions.Length; i++)
            {
                actions[i].Run();
            }
        }

        public override void Stop()
        {
            for (int i = 0; i < actions.Length; i++)
            {
                actions[i].Stop();
            }
        }
    }
}
