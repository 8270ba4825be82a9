/*
 * Shows a tutorial message box with a title, an optional message, extra content and objectives.
 * Show resets the panel through _Setup, fades it in, moves it when given a position and fills the
 * texts. A caller can then show the Next button and poll CanClose until Next has been pressed.
 */
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace TalviNix 
{
    public class TutorialPanel : FadeMenu<TutorialPanel>
    {
        public LocalizedText title;
        public LocalizedText message;

        [Space]

        public RectTransform content;
        public RectTransform objectives;
        public GameObject nextButton;

        public TweenAnimator animator;

        Coroutine _hideCoroutine;
        TextWrapper _messageText;

        /// <summary>
        /// Set by Next and reset by ShowNextButton; CanClose reports it.
        /// </summary>
        bool _nextPressed;

        GameObject _extraContent;
        TextWrapper _textWrapper;

        #region Unity
        protected override void Awake() {
            base.Awake();

            _messageText = TextWrapper.Create(message.gameObject);
            _messageText.SetText("");

            _Setup();
        }
        #endregion

        #region Static
        /// <summary>
        /// Showing clears the old content, objectives and message before filling again;
        /// re-showing while already visible also stops the coroutines.
        /// </summary>
        public static void Show(string titleId, string messageId, Vector2 position) 
        {
            if(Instance) {
                if(Instance.IsActive) {
                    Instance.StopAllCoroutines();
                }
                Instance._Setup();
            }

            FadeIn();

            // Vector2.zero keeps the current position.
            if(position != Vector2.zero)
            {
                (Instance.canvasGroup.transform as RectTransform).anchoredPosition = position;
            }

            if(Instance.title)
            {
                Instance.title.SetLocalizedId(titleId);
            }

            // With no message id, the message stays hidden, as _Setup left it.
            if(Instance.message && !string.IsNullOrEmpty(messageId)) {
                Instance.message.gameObject.SetActive(true);
                Instance.message.SetLocalizedId(messageId);
            }
        }
        #endregion

        #region Overrides
        public override void OnActivate()
        {
            base.OnActivate();

            if (animator)
            {
                animator.Play();
            }
            // The panel accepts input only while active.
            canvasGroup.interactable = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            
            if (animator)
            {
                animator.RestoreDefaults();
            }
            canvasGroup.interactable = false;
        }
        #endregion

        #region Public
        public void AddContent(GameObject contentPrefab)
        {
            if(contentPrefab) {
                content.gameObject.SetActive(true);
                // The clone is parented without keeping world position and becomes the object
                // _Setup destroys on the next Show.
                _extraContent = Instantiate(contentPrefab);
                _extraContent.transform.SetParent(content, false);
            }
        }

        /// <summary>
        /// Showing the button re-arms the close check, so CanClose stays false until Next is
        /// pressed again.
        /// </summary>
        public void ShowNextButton()
        {
            nextButton.SetActive(true);
            _nextPressed = false;
        }

        public void Next()
        {
            _nextPressed = true;
        }

        public bool CanClose()
        {
            return _nextPressed;
        }
        #endregion

        #region Private
        void _Setup()
        {
            if(_extraContent) {
                Destroy(_extraContent);
            }

            // Destroy is deferred to the end of the frame, so destroying children while iterating
            // the transform leaves the loop intact.
            foreach(Transform t in objectives) 
            {
                Destroy(t.gameObject);
            }

            // Message, Next button and content area all start hidden; Show and AddContent turn on
            // what each call needs.
            message.gameObject.SetActive(false);
            nextButton.SetActive(false);

            content.gameObject.SetActive(false);
        }
        #endregion
    }
}
