using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
using Utils;

    /// <summary>
    /// One asset can serve many animators; the animator writes the current context into the shared
    /// field before each call, so calls must follow that.
    /// </summary>
    public abstract class TweenAnimation : ScriptableObject
    {
        public float duration;
        public float delay;
        public bool loop;
        /// <summary>
        /// Ease passed to the Equations helpers.
        /// </summary>
        public Ease interpolationCurve;

        [HideInInspector]
        public TweenContext context;

        /// <summary>
        /// Called once per tween in the animator's Awake; captures defaults from the target at that
        /// moment.
        /// </summary>
        public abstract TweenContext CreateContext(TweenAnimator animator, TweenAnimator.Tween tweenData);

        /// <summary>
        /// Server as an 'initiator' for the animation.
        /// </summary>
        public abstract void InitContext();

        /// <summary>
        /// Returns false when interpolation is complete.
        /// </summary>
        public abstract bool Interpolate();

        /// <summary>
        /// Restore to default transform positions, sizes etc.
        /// </summary>
        public abstract void RestoreDefaults();
    }

    /// <summary>
    /// Per-tween runtime state; started and stopped are reset by the animator when it stops.
    /// </summary>
    public class TweenContext
    {
        public TweenAnimator animator;
        public TweenAnimator.Tween tween;
        public float startTime;
        public float currentTime;
        public bool started, stopped;
    }
}
