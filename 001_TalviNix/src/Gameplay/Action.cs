/*
 * Base component for scene actions: Run and Stop do nothing here, and Target falls back to this
 * object when no target is assigned or the assigned one was destroyed.
 */
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class Action : MonoBehaviour
    {
        public GameObject target;

        public GameObject Target
        {
            get
            {
                if (target)
                    return target;

                return gameObject;
            }
        }

        public virtual void Run() { }

        public virtual void Stop() { }
    }
}
