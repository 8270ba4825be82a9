/*
 * Steps a set of tweens, each a target RectTransform paired with a TweenAnimation asset, keeping
 * one context per tween by index. The asset holds only a single context field, so each method
 * assigns the tween's context before it calls into the asset. Play records a start time and takes
 * ownership of each target's TweenTarget. Update starts each tween once its delay has passed and
 * interpolates it until it is done, or restarts it when it loops, and stops the animator once all
 * tweens are finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
using Utils;

    public class TweenAnimator : MonoBehaviour, IColorable
    {
        public bool unscaledTime;

    [System.Serializable]
        public class Tween
        {
            public RectTransform target;
            public TweenAnimation animation;
            [HideInInspector]
            public TweenTarget referenceTarget;
        }

        public Tween[] tweens;
        public bool playOnEnable;
        /// <summary>
        /// Parallel to tweens; a null entry means the tween has no animation, and Update counts it
        /// as already stopped.
        /// </summary>
        protected List<TweenContext> _tweenContexts;
        public bool IsPlaying { get; private set; }
        protected float _startTime;
        public Color ColorableColor { get; set; }

        protected virtual void Awake()
        {
            _tweenContexts = new List<TweenContext>();

            for (int i = 0, __length = tweens.Length; i < __length; i++)
            {
                // Adds a TweenTarget where one is missing, so Play can always record the owning
                // animator and stop it.
                tweens[i].referenceTarget = tweens[i].target.GetComponent<TweenTarget>();
                if (tweens[i].referenceTarget == null)
                {
                    tweens[i].referenceTarget = tweens[i].target.gameObject.AddComponent<TweenTarget>();
                }

                if (tweens[i].animation != null)
                {
                    _tweenContexts.Add(tweens[i].animation.CreateContext(this, tweens[i]));
                }
                else
                {
                    _tweenContexts.Add(null);
                }
            }
        }

        protected virtual void OnEnable()
        {
            if (playOnEnable)
            {
                Play();
            }
        }

        /// <summary>
        /// Ignored while playing unless forcePlay is set; a forced call resets _startTime but
        /// leaves each context's flags, so tweens that already started or stopped are not
        /// restarted.
        /// </summary>
        public virtual void Play(bool forcePlay = false)
        {
            if (IsPlaying && !forcePlay)
                return;

            if (unscaledTime)
            {
                _startTime = Time.unscaledTime;
            }
            else
            {
                _startTime = Time.time;
            }

            for (int i = 0, __length = tweens.Length; i < __length; i++)
            {
                TweenAnimator __anim = tweens[i].referenceTarget.runningAnimator;
                // Another animator still on this target is stopped, without restoring defaults, so
                // only one animator drives the target.
                if (__anim != null && __anim != this)
                {
                    __anim.Stop();
                }

                tweens[i].referenceTarget.runningAnimator = this;
            }

            IsPlaying = true;
        }

        public virtual void Stop()
        {
            _Stop();
        }

        public virtual void Shutdown()
        {
            _Stop(true);
        }

        /// <summary>
        /// Returns each target to the default defined by its animation and leaves IsPlaying
        /// unchanged.
        /// </summary>
        public virtual void RestoreDefaults()
        {
            for (int i = 0; i < tweens.Length; i++)
            {
                TweenContext context = _tweenContexts[i];
                if (context == null)
                    continue;
                tweens[i].animation.context = context;

                tweens[i].animation.RestoreDefaults();
            }
        }

        /// <summary>
        /// Clears both flags on every context so the next Play waits out each delay again; defaults
        /// are restored only for Shutdown.
        /// </summary>
        void _Stop(bool restoreDefaults = false)
        {
            if (IsPlaying)
            {
                IsPlaying = false;

                for (int i = 0; i < tweens.Length; i++)
                {
                    TweenContext context = _tweenContexts[i];
                    if (context == null)
                        continue;
                    context.started = false;
                    context.stopped = false;

                    if (restoreDefaults)
                    {
                        tweens[i].animation.context = context;

                        tweens[i].animation.RestoreDefaults();
                    }
                }
            }
        }

        void Update()
        {
            if (!IsPlaying)
                return;

            float __currentTime;
            if (unscaledTime)
            {
                __currentTime = Time.unscaledTime;
            }
            else
            {
                __currentTime = Time.time;
            }

            int __numberStoppedAnims = 0;
            for (int i = 0; i < tweens.Length; i++)
            {
                Tween tween = tweens[i];
                TweenContext context = _tweenContexts[i];
                if (context == null)
                {
                    __numberStoppedAnims++;
                    continue;
                }

                tween.animation.context = context;

                // Example: with delay 0.5 and Play at t=2, the first frame at t>=2.5 calls
                // InitContext, which captures the start state.
                if (!context.started
                    && !context.stopped
                    && __currentTime - _startTime >= tween.animation.delay
                )
                {
                    context.started = true;
                    context.startTime = __currentTime;

                    tween.animation.InitContext();
                }

                if (context.started)
                {
                    // Measured from the tween's own start, so duration does not include the delay.
                    context.currentTime = __currentTime - context.startTime;

                    if (!tween.animation.Interpolate())
                    {
                        // Looping restarts timing without calling InitContext again, so the
                        // captured start and delta are reused.
                        if (tween.animation.loop)
                        {
                            context.startTime = __currentTime;
                        }
                        else
                        {
                            context.started = false;
                            context.stopped = true;
                        }
                    }
                }

                if (context.stopped)
                {
                    __numberStoppedAnims++;
                }
            }

            // An empty tweens array also stops here, on the first frame.
            if (__numberStoppedAnims == tweens.Length)
            {
                Stop();
            }
        }
    }
}
