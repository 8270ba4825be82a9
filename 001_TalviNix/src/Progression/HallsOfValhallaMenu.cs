/*
 * Halls menu holding the shared pause flag and the interaction tooltip. IsPaused is static, so
 * pause menus and managers set it without an instance; changing it sets the time scale and adjusts
 * the favor camera's manual-control counter. The two hint methods restart one coroutine, which
 * shows the current interaction trigger's hint, keeps the tooltip over its hint location each
 * frame and hides it once no trigger is current. OnPause opens the pause menu unless either camera
 * is light blinded.
 */
using Rewired;
using TalviNix.Game;
using TalviNix.UI;
using System.Collections;
using UnityEngine;

namespace TalviNix.Progression
{
    public class HallsOfValhallaMenu : SimpleMenu<HallsOfValhallaMenu>
    {
        private static bool _isPaused = false;

        public static bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                // Repeated values are ignored, so each pause adds exactly one to the camera
                // counter and each unpause removes one; the sequence false, true, true, false
                // leaves it unchanged. HallsOfFavorCamera.Instance must exist whenever the value
                // changes.
                if(_isPaused == value )
                {
                    return;
                }

                _isPaused = value;

                Time.timeScale = _isPaused ? 0 : 1;

                HallsOfFavorCamera.Instance.DisableManualControl += _isPaused ? 1 : -1;
            }
        }

        [Header("References")]
        public RectTransform interactionTooltip;
        public LocalizedText interactionTooltipMessage;

        public TextMeshProGlyphParser parser;

        public int defaultPlayer;

        private bool _playerAtGod = false;
        private Coroutine _whitePanelRoutine;
        private Coroutine _hintRoutine;

        private Camera _cam;

        protected override void Awake()
        {
            base.Awake();

            interactionTooltip.gameObject.SetActive(false);
            // Binds the glyph parser to the Rewired player with id defaultPlayer.
            parser.SetInputPlayer(ReInput.players.GetPlayer(defaultPlayer));
        }

        private void Start()
        {
            // Cached once for projecting the tooltip onto the screen.
            _cam = Camera.main;
        }

        public override void OnActivate()
        {
            base.OnActivate();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            interactionTooltip.gameObject.SetActive(false);
        }

        /// <summary>
        /// The trigger argument only gates the call; the text and position come from
        /// InteractionTrigger.CurrentInteractionTrigger, and any running hint routine is stopped
        /// first.
        /// </summary>
        public void DisplayInteractionHint(InteractionTrigger interactionTrigger)
        {
            if( interactionTrigger != null )
            {
                if (_hintRoutine != null)
                {
                    StopCoroutine(_hintRoutine);
                }
                _hintRoutine = StartCoroutine(_InteractionHintRoutine());
            }
        }

        /// <summary>
        /// Same restart as above; the door only gates it.
        /// </summary>
        public void DisplayGodDoorHint(GodDoor godDoor)
        {
            if (godDoor != null)
            {
                if (_hintRoutine != null)
                {
                    StopCoroutine(_hintRoutine);
                }
                _hintRoutine = StartCoroutine(_InteractionHintRoutine());
            }
        }

        IEnumerator _InteractionHintRoutine()
        {
            // The message is set before waiting a frame and before the tooltip is shown.
            interactionTooltipMessage.localizedStringID = InteractionTrigger.CurrentInteractionTrigger.hintMessage;
            interactionTooltipMessage.Localize();

            yield return null;

            if (interactionTooltip != null && InteractionTrigger.CurrentInteractionTrigger)
            {
                interactionTooltip.position = _cam.WorldToScreenPoint(InteractionTrigger.CurrentInteractionTrigger.hintLocationOverride.position);
            }

            interactionTooltip.gameObject.SetActive(true);

            // Follows the trigger each frame and ends, hiding the tooltip, once no trigger is
            // current.
            while(InteractionTrigger.CurrentInteractionTrigger)
            {
                yield return null;

                if (interactionTooltip != null && InteractionTrigger.CurrentInteractionTrigger)
                {
                    interactionTooltip.position = _cam.WorldToScreenPoint(InteractionTrigger.CurrentInteractionTrigger.hintLocationOverride.position);
                }
            }

            interactionTooltip.gameObject.SetActive(false);
        }

        public void ExitToMenu()
        {
            GameState<GameStateMenu>.Activate();
        }

        public void OnPause()
        {
            // While either camera is light blinded, the pause request is dropped.
            if( HallsOfFavorCamera.Instance != null && HallsOfFavorCamera.Instance.LightBlinded )
            {
                return;
            }

            if (GodBlessingCamera.Instance != null && GodBlessingCamera.Instance.LightBlinded)
            {
                return;
            }

            SimpleMenu<HallsOfGodsPauseMenu>.Show();
        }
    }
}
