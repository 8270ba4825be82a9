using System;
using System.Collections;
using UnityEngine;

namespace TalviNix.UI
{
    /// <summary>
    /// Menu that fades its CanvasGroup in and out; T is the concrete menu type, giving each
    /// subclass its own static Instance.
    /// </summary>
    public class FadeMenu<T> : Menu<T> where T : FadeMenu<T>
    {
        public CanvasGroup canvasGroup;
        public AnimationCurve fadeCurve;
        public float fadeTime = 1.5f;
        public bool fadeFromCurrentState = false;

        protected Action _pendingAction;

        /// <summary>
        /// Per-call copies of the time and curve, so overrides do not overwrite the inspector
        /// values.
        /// </summary>
        private float _fadeTime;
        
        private AnimationCurve _fadeCurve;

        public static void Show(MenuParameters menuParameters)
        {
            Open(menuParameters);
        }
        
        public static void Show()
        {
            Open();
        }

        public static void Hide()
        {
            Close();
        }

        /// <summary>
        /// Fades the window in over the given time and settings
        /// </summary>
        /// <param name="time">Overrides the window fade time if not 0.f </param>
        /// <param name="curve">Overrides the window fade curve if not null</param>
        /// <param name="endAction">Action to call when the fade has finished</param>
        public static void FadeIn(float time = 0.0f, AnimationCurve curve = null, Action endAction = null)
        {
            Open();

            // Open may fail to produce an instance; then there is nothing to fade.
            if (Instance == null)
                return;

            Instance._fadeTime = Instance.fadeTime;
            // Zero means use the inspector time; a genuine zero-length fade cannot be requested
            // this way.
            if (time != 0.0f)
                Instance._fadeTime = time;

            Instance._fadeCurve = Instance.fadeCurve;
            if (curve != null)
                Instance._fadeCurve = curve;

            // Only one pending action is kept: starting a new fade replaces the previous callback.
            Instance._pendingAction = endAction;
            Instance.StartCoroutine(Instance._Show());
        }

        /// <summary>
        /// Fades the window out over the given time and settings
        /// </summary>
        /// <param name="time">Overrides the window fade time if not 0.f </param>
        /// <param name="curve">Overrides the window fade curve if not null</param>
        /// <param name="endAction">Action to call when the fade has finished</param>
        public static void FadeOut(float time = 0.0f, AnimationCurve curve = null, Action endAction = null)
        {
            if (Instance == null)
                return;

            Instance._fadeTime = Instance.fadeTime;
            if (time != 0.0f)
                Instance._fadeTime = time;

            Instance._fadeCurve = Instance.fadeCurve;
            if (curve != null)
                Instance._fadeCurve = curve;

            Instance._pendingAction = endAction;
            Instance.StartCoroutine(Instance._Hide());
        }

        protected IEnumerator _Show()
        {
            // With fadeFromCurrentState, an interrupted fade resumes from its current alpha
            // instead of snapping to 0.
            var start = fadeFromCurrentState ? canvasGroup.alpha : 0f;
            yield return canvasGroup.Fade(_fadeTime, _fadeCurve, start, 1);
            // Waits a further full fade time after reaching opaque before calling the end action;
            // e.g. 1.5 s fade means the callback fires after about 3 s of unscaled time.
            yield return new WaitForSecondsRealtime(_fadeTime);

            // Taken before it runs: a fade started over this one replaced the action, and both
            // fades ending must not run it twice.
            Action pendingAction = _pendingAction;
            _pendingAction = null;
            if (pendingAction != null)
                pendingAction();
        }

        private IEnumerator _Hide()
        {
            yield return canvasGroup.Fade(_fadeTime, _fadeCurve, 1, 0);

            // Taken before it runs, as in _Show.
            Action pendingAction = _pendingAction;
            _pendingAction = null;
            if (pendingAction != null)
                pendingAction();

            // Closes only after the callback, so the action still runs while the menu is open.
            Close();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Activation forces full opacity; FadeIn overrides this by starting its own fade.
            canvasGroup.alpha = 1.0f;
        }
    

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            canvasGroup.alpha = 0.0f;
        }
    }
}
