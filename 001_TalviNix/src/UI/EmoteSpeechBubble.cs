/*
 * Shows an emote's icon and localized text in a bubble that follows a target transform, turns
 * toward the UI camera, fades out and then destroys itself. Setup picks the target and starts the
 * lifetime coroutine, which does all the movement and fading each frame. Append can then move the
 * bubble onto another bubble, so bubbles stack, and chains their removal. The panel stays hidden
 * until the coroutine has a target to follow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class EmoteSpeechBubble : MonoBehaviour
    {
        public System.Action OnDeactivate;

        public float selfDestructTime = 4;
        public float floatingHeight = 16f;
        public float bubbleHeight = 8f;
        public float smoothTime = 0.5f;
        public float startFadeTime = 3f;

        public Image image;
        public LocalizedText localizedText;
        public GameObject parentPanel;

        public CanvasGroup fadeGroup;
        private Transform _hoverTransform; // where to position this above?
        private float _timeAlive = 0;
        private float _refVel = 0;
        float _worldHeight;
        Coroutine _selfDestructRoutine;
        EmoteSpeechBubble _appendedSpeechBubble;

        private void Awake()
        {
            // Hidden from the start, so a bubble with no target never appears while it counts
            // down.
            parentPanel.gameObject.SetActive(false);
        }
        public void Setup(EmoteData emoteData, Transform hoverTransform)
        {
            _hoverTransform = hoverTransform;

            if (_hoverTransform != null)
            {
                // Starts the damped height halfway up. For example, with the target at y = 0 and
                // floatingHeight 16, it starts at 8 and rises toward 16.
                _worldHeight = Mathf.Lerp(_hoverTransform.position.y, _hoverTransform.position.y + floatingHeight, 0.5f);

                transform.position = _hoverTransform.position + Vector3.up * (_hoverTransform.position.y + floatingHeight);
                transform.LookAt(VideoManager.Instance.UICamera.transform);

            }


            _selfDestructRoutine = StartCoroutine(SelfDestructRoutine());


            localizedText.localizedStringID = emoteData.localisedString;
            image.sprite = emoteData.icon;
        }

        /// <summary>
        /// Stacks this bubble bubbleHeight above the given one and removes it when that one
        /// propagates its deactivation. Setup also sets the target, so calling it after Append
        /// would replace the stacked target.
        /// </summary>
        public void Append(EmoteSpeechBubble speechBubble)
        {
            if (speechBubble != null)
            {
                _appendedSpeechBubble = speechBubble;
                speechBubble.OnDeactivate += PropagateDeactivate;

                _hoverTransform = speechBubble.transform;
                floatingHeight = bubbleHeight;
            }
        }

        IEnumerator SelfDestructRoutine()
        {
            while (_timeAlive <= selfDestructTime)
            {
                _timeAlive += Time.deltaTime;
                yield return new WaitForEndOfFrame();


                // Setup movement towards head.
                if (_hoverTransform != null)
                {
                    // Only the height lags behind, by smoothTime with a maximum speed of 100. The
                    // target's other axes are followed at once.
                    _worldHeight = Mathf.SmoothDamp(_worldHeight, _hoverTransform.position.y + floatingHeight, ref _refVel, smoothTime, 100f);
                    transform.position = _hoverTransform.position.WithY(0) + Vector3.up * _worldHeight;
                    transform.LookAt(VideoManager.Instance.UICamera.transform);
                    parentPanel.SetActive(true);
                }

                // With the defaults (3 and 4), alpha stays 1 until 2 s, falls linearly to 0 at 3 s
                // and stays 0 until the object is destroyed after 4 s.
                fadeGroup.alpha = Mathf.Clamp01((startFadeTime - _timeAlive) / (selfDestructTime - startFadeTime));
            }
            
            // Ending by timeout does not raise OnDeactivate, so bubbles stacked on this one run
            // their own timers.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (_appendedSpeechBubble)
            {
                _appendedSpeechBubble.OnDeactivate -= PropagateDeactivate;
            }
        }

        /// <summary>
        /// Raises OnDeactivate first, so each bubble appended above this one destroys itself and
        /// passes the call on up the stack.
        /// </summary>
        public void PropagateDeactivate()
        {
            OnDeactivate?.Invoke();
            Destroy(gameObject);
        }
    }
}
