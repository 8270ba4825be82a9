/*
 * Runs a loot chest reveal for a batch of dispatched items. Items, Mode and the flags are assigned
 * by the caller before Play. Play calls Presetup, which resets the UI and builds one scroll
 * indicator per item. ButtonAction, from the UI or from the online auto-close routine, moves a
 * state machine from WAIT to CLAIM to CLOSE. Animator events from the chest enable the button.
 * PlayRoutine waits on those states to show the first item, then fades out, restores cameras and
 * invokes OnFinished.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.Inventory;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class LootCutscene : GameCutscene
    {
        /// <summary>
        /// Chooses which of the three chest animators ChestAnimator returns.
        /// </summary>
        public enum LootMode
        {
            Default,
            Pumpkin,
            Tournament
        }
        /// <summary>
        /// WAIT is before the chest opens, CLAIM is while items are browsed, and CLOSE ends
        /// PlayRoutine.
        /// </summary>
        private enum State
        {
            WAIT,
            CLAIM,
            CLOSE,
        }

        public Transform itemSlot;
        public string closeLocId;
        public string victoryLocId;
        public string defeatLocId;
        public string nextLocId;

        /// <summary>
        /// Seconds before the online auto-close routine opens the chest. autoCloseTime is the
        /// further wait before it closes.
        /// </summary>
        public float autoOpenTime = 6f;
        public float autoCloseTime = 3f;

        public Animator defaultChest;
        public Animator pumpkinChest;
        public Animator tournamentChest;

        public AudioSource musicSource;

        public LocalizedText buttonText;
        public LocalizedText itemTitle;
        public LocalizedText itemDescription;
        public TMPro.TMP_Text itemsCountText;
        public TMPro.TMP_Text matchResultText;

        public GameObject scrollRoot;
        public GameObject btnLeft;
        public GameObject btnRight;
        public Image itemScrollImage;
        /// <summary>
        /// The scroll image of the item on show uses imgActiveColor; all others use
        /// imgInactiveColor.
        /// </summary>
        public Color imgActiveColor;
        public Color imgInactiveColor;
        public Gameplay.TransformLerpAction upLerpAction;
        public Gameplay.TransformLerpAction downLerpAction;
        public RectTransform circleRect;

        private List<DispatchItem> _itemsBatch;
        private State _state;
        private int _currentItemIdx;
        private ItemPreview _currentItem;
        private List<Image> _itemScrollImages;
        private AnimatorEventReceiver _evRec;
        /// <summary>
        /// Gate for ButtonAction. It is cleared by Presetup and after opening, and set again by the
        /// chest's animator events.
        /// </summary>
        private bool _buttonActionReady;

        /// <summary>
        /// Whether the cutscene can be run again
        /// </summary>
        public bool RepatableCutscene { get; set; }
        public bool SkipFadeIn { get; set; }
        public bool SkipFadeOut { get; set; }
        public LootMode Mode { get; set; }
        /// <summary>
        /// Set-only. The list must be assigned and non-empty before Play, because Presetup and
        /// _UpdateCurrentItem read its count and its first element.
        /// </summary>
        public List<DispatchItem> Items
        {
            set { _itemsBatch = value; }
        }

        public Animator ChestAnimator
        {
            get
            {
                // Any mode other than Pumpkin or Tournament, including Default, uses the default
                // chest.
                switch (Mode)
                {
                    case LootMode.Pumpkin:
                        return pumpkinChest;
                    case LootMode.Tournament:
                        return tournamentChest;
                    default:
                        return defaultChest;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            ChestAnimator.gameObject.SetActive(false);
            itemDescription.SetText(string.Empty);
            itemTitle.Text.SetText(string.Empty);
            itemsCountText.text = string.Empty;
            pumpkinChest.gameObject.SetActive(false);
            defaultChest.gameObject.SetActive(false);
            tournamentChest.gameObject.SetActive(false);

            // Places the circle at the end point of the up lerp before any lerp has run.
            circleRect.transform.position = upLerpAction.end.transform.position;
        }

        private void _OnAnimEvent(string evName)
        {
            // "BtnReady" enables the button and shows the unlock prompt. "Hide" runs the down lerp
            // and enables the button. Other event names are ignored.
            if (evName.Equals("BtnReady"))
            {
                _buttonActionReady = true;
                itemTitle.SetLocalizedId("menu_loot_unlock_your_chest");
                return;
            }

            if (evName.Equals("Hide"))
            {
                downLerpAction.Run();
                _buttonActionReady = true;
            }
        }
        
        public override void Play()
        {
            // Presetup runs before base.Play, so state, indicators and the previous item are reset
            // first.
            Presetup();

            base.Play();
        }

        public void ShowNextItem()
        {
            _itemScrollImages[_currentItemIdx].color = imgInactiveColor;
            // Wraps forward. With 3 items, index 2 goes to 0.
            _currentItemIdx = (_currentItemIdx + 1) % _itemsBatch.Count;
            _UpdateCurrentItem();
        }

        public void ShowPrevItem()
        {
            _itemScrollImages[_currentItemIdx].color = imgInactiveColor;
            // Adding Count keeps the operand non-negative, because C# % can return negatives. With
            // 3 items, index 0 gives (3 + 0 − 1) % 3 = 2.
            _currentItemIdx = (_itemsBatch.Count + _currentItemIdx - 1) % _itemsBatch.Count;
            _UpdateCurrentItem();
        }

        public void ButtonAction()
        {
            if (!_buttonActionReady)
            {
                return;
            }

            switch (_state)
            {
                case State.WAIT:
                    // The button stays locked after opening until the chest animator sends another
                    // event.
                    _buttonActionReady = false;
                    ChestAnimator.SetTrigger("Open");
                    // Repeatable cutscenes label the button with nextLocId, others with
                    // closeLocId.
                    buttonText.SetLocalizedId(RepatableCutscene ? nextLocId : closeLocId);
                    // Browsing controls appear only when there is more than one item to scroll
                    // through.
                    if (_itemsBatch.Count > 1)
                    {
                        scrollRoot.SetActive(true);
                        btnLeft.SetActive(true);
                        btnRight.SetActive(true);
                    }
                    _state = State.CLAIM;
                    break;

                case State.CLAIM:
                    // Moving to CLOSE releases the final wait in PlayRoutine. Presses in CLOSE
                    // fall through to default and do nothing.
                    upLerpAction.Run();
                    _state = State.CLOSE;
                    break;

                default:
                    break;
            }
        }

        public void SetVictoryStatus(bool victory)
        {
            matchResultText.text = LocalizationManager.Instance.TryGetLocalizedText(victory ? victoryLocId : defeatLocId);
        }

        public void SetCustomStatus(string text)
        {
            matchResultText.text = text;
        }

        protected override void Presetup()
        {
            base.Presetup();
            
            // Hooks the animator of the chest selected by the current Mode, so Mode must be set
            // before Play.
            _evRec = ChestAnimator.GetComponent<AnimatorEventReceiver>();
            _evRec.OnAnimatorEvent = _OnAnimEvent;

            itemDescription.SetText(string.Empty);
            itemTitle.Text.SetText(string.Empty);
            itemsCountText.text = string.Empty;
            _state = State.WAIT;
            _buttonActionReady = false;

            musicSource.Play();

            _currentItemIdx = 0;
            if (_itemScrollImages != null)
            {
                // Index 0 is the scene's template image and is kept; only the clones from an
                // earlier run are destroyed.
                for (int i = 1; i < _itemScrollImages.Count; i++)
                {
                    Destroy(_itemScrollImages[i].gameObject);
                }
            }
            _itemScrollImages = new List<Image>();
            itemScrollImage.color = imgInactiveColor;
            _itemScrollImages.Add(itemScrollImage);
            // Builds the template plus Count − 1 clones, one image per item. For example, 4 items
            // give the template and 3 clones.
            for (int i = 1; i < _itemsBatch.Count; i++)
            {
                var scrollImage = Instantiate(itemScrollImage.gameObject, itemScrollImage.transform.parent);
                _itemScrollImages.Add(scrollImage.GetComponent<Image>());
            }
            scrollRoot.SetActive(false);
            btnLeft.SetActive(false);
            btnRight.SetActive(false);
            itemsCountText.text = string.Empty;

            if (_currentItem != null)
            {
                Destroy(_currentItem.gameObject);
            }
        }

        private void _UpdateCurrentItem()
        {
            // Only one preview exists at a time; the previous one is destroyed before the next is
            // fetched.
            if (_currentItem != null)
            {
                Destroy(_currentItem.gameObject);
            }

            _currentItem = GameManagers.Inventory.Preview.Get(_itemsBatch[_currentItemIdx].info);

            if (_currentItem != null)
            {
                _currentItem.transform.SetParent(itemSlot);
                _currentItem.transform.Defaults();

                _currentItem.SetNameText(itemTitle);
                _currentItem.SetDescriptionText(itemDescription);
                _currentItem.SetQuantity(_itemsBatch[_currentItemIdx].quantity);
                _currentItem.Activate();

                int uiLayer = LayerMask.NameToLayer("UI");
                // GetComponentsInChildren includes the root's own Transform, so the root moves to
                // the UI layer too.
                foreach (var item in _currentItem.GetComponentsInChildren<Transform>())
                {
                    item.gameObject.layer = uiLayer;
                }

                // If the preview service returns null, the highlight and the counter are not
                // updated.
                _itemScrollImages[_currentItemIdx].color = imgActiveColor;
                if (_itemsBatch.Count > 1)
                {
                    // Shows a one-based position. For example, index 1 of 5 items reads "2/5".
                    itemsCountText.text = string.Format("{0}/{1}", _currentItemIdx + 1, _itemsBatch.Count);
                }
                else
                {
                    itemsCountText.text = string.Empty;
                }
            }
        }

        protected override IEnumerator PlayRoutine()
        {
            // This override does not call the base routine, so it sets and clears _isPlaying
            // itself.
            _isPlaying = true;

            if (GameManagers.ModeManager.IsOnlineMode())
            {
                // Only online modes get the timed auto-advance; elsewhere the player must press
                // the button.
                StartCoroutine(_AutoCloseRoutine());
            }

            FadeToColorPostEffect fadeEffect = cam.GetComponent<FadeToColorPostEffect>();
            if (VideoManager.Instance.GameCamera != null)
            {
                VideoManager.Instance.GameCamera.gameObject.SetActive(false);
            }
            if(VideoManager.Instance.UICamera)
            {
                VideoManager.Instance.UICamera.gameObject.SetActive(false);
            }

            if (!SkipFadeIn)
            {
                GameManagers.Sound.FadeSceneMusic(true);
                if (fadeEffect && fadeInConfig)
                {
                    fadeEffect.Play(fadeInConfig);
                }
            }

            ChestAnimator.gameObject.SetActive(true);

            UI.SimpleMenu<LootMenu>.Show();
            
            // Waits until the first button press opens the chest.
            yield return new WaitUntil(() => _state == State.CLAIM);

            // Realtime wait, so the delay before the first item also elapses when time scale is
            // zero.
            yield return new WaitForSecondsRealtime(1.0f);
            _UpdateCurrentItem();
            
            yield return new WaitUntil(() => _state == State.CLOSE);

            if (!SkipFadeOut)
            {
                if (fadeEffect && fadeOutConfig)
                {
                    fadeEffect.Play(fadeOutConfig);
                }

                // Waits the fade-out duration even when no fade effect or component exists.
                yield return new WaitForSecondsRealtime(fadeOutConfig.time);

                UI.SimpleMenu<LootMenu>.Hide();

                // Cameras and scene music are restored only when there is no match. With
                // SkipFadeOut, the menu is not hidden and nothing is restored.
                if (GameManagers.Match == null)
                {
                    if (VideoManager.Instance.GameCamera)
                    {
                        VideoManager.Instance.GameCamera.gameObject.SetActive(true);
                    }
                    if (VideoManager.Instance.UICamera)
                    {
                        VideoManager.Instance.UICamera.gameObject.SetActive(true);
                    }
                    if (VideoManager.Instance.MainCamera)
                    {
                        VideoManager.Instance.MainCamera.gameObject.SetActive(true);
                    }

                    if (GameManagers.Sound)
                    {
                        GameManagers.Sound.FadeSceneMusic(false);
                    }
                }
            }

            _isPlaying = false;

            OnFinished?.Invoke();
        }

        private IEnumerator _AutoCloseRoutine()
        {
            // Each automatic press goes through the readiness gate, so a press made while the
            // button is locked has no effect and is not retried.
            yield return new WaitForSecondsRealtime(autoOpenTime);
            if (_state == State.WAIT)
            {
                ButtonAction();
            }

            // This wait starts after the first one. With the defaults, the close attempt happens 9
            // s after the routine starts.
            yield return new WaitForSecondsRealtime(autoCloseTime);
            if (_state == State.CLAIM)
            {
                ButtonAction();
            }
        }
    }
}
