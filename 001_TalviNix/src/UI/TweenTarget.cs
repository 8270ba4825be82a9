/*
 * Records which animator currently drives this target, so a newly playing animator can stop it.
 */
using UnityEngine;

namespace TalviNix.UI
{
    public class TweenTarget : MonoBehaviour
    {
        [HideInInspector]
        public TweenAnimator runningAnimator;

        void Awake()
        {
            runningAnimator = null;
        }
    }
}
