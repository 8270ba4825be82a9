/*
 * Base for automatic tips: each derived class supplies a coroutine that watches gameplay and
 * decides when to show, close or finish its tip. Every change of match state to PLAY sets the
 * listening flag and starts the coroutine, unless learning mode reports the hint with declaredId
 * as cleared. Any other state aborts a listening tip. _Trigger adds the tip to the panel, passing
 * _OnInteract as a callback when promptFunctionality is set, and _Close removes it. _Abort clears
 * listening, stops the coroutine and removes the tip if it is shown. _Clear records the hint as
 * cleared, so later PLAY transitions skip it.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;
    using Progression;

    public abstract class PlayerAutoTipsBase : MonoBehaviour
    {
        public TipsPanel.TipParameters parameters;

        [Header("Parameters")]
        public int declaredId = -1;
        public float closeWaitTime = 2f;

        public virtual bool IsListening { get; protected set; }
        public virtual bool IsShowing { get { return TipsPanel.IsShowing(parameters); } }

        private Coroutine _tipWaitRoutine;

        private ILearningMode _learningMode;

        public abstract IEnumerator _TipWaitingRoutine();

        protected virtual void Start()
        {
            // This is null when the match mode is not a learning mode; then hints are never
            // checked or cleared.
            _learningMode = GameManagers.Match.Mode as ILearningMode;

            GameManagers.Match.OnStateChanged += _OnGameStateChange;
        }

        protected virtual void OnDestroy()
        {
            if (GameManagers.Match != null)
                GameManagers.Match.OnStateChanged -= _OnGameStateChange;
        }

        protected void _OnGameStateChange(MatchManager.State state)
        {
            if (state == MatchManager.State.PLAY)
            {
                if (_learningMode != null)
                {
                    if(_learningMode.IsHintCleared(declaredId))
                    {
                        return;
                    }
                }

                IsListening = true;
                _tipWaitRoutine = StartCoroutine(_TipWaitingRoutine());
            }
            else
            {
                if (IsListening)
                    _Abort();
            }
        }

        protected virtual void _Trigger()
        {
            if (parameters.promptFunctionality)
                TipsPanel.AddTip(parameters, _OnInteract);
            else
                TipsPanel.AddTip(parameters);
        }

        protected virtual void _Close()
        {
            TipsPanel.RemoveTip(parameters);
        }

        protected virtual void _Abort()
        {
            IsListening = false;

            if (_tipWaitRoutine != null)
                StopCoroutine(_tipWaitRoutine);

            if (IsShowing)
                TipsPanel.RemoveTip(parameters);
        }

        protected void _Clear()
        {
            if (_learningMode == null)
            {
                return;
            }

            _learningMode.ClearHint(declaredId);
        }

        protected void _ShowCheckmark(bool show)
        {
            if (IsShowing)
                TipsPanel.EnableCheckmark(parameters, show);
        }

        protected virtual void _OnInteract()
        {

        }
    }
}
