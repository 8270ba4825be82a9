/*
 * Drives the main menu wheel. It keeps the selected option index, moves it with left and right
 * input or with an external button selection, fires the wheel animator's select and activate
 * triggers, and then opens the menu tied to that option's action. Option data and the animator
 * live on the scene's MainMenuManager, while the buttons list here is indexed in step with those
 * options. A state field gates input, and only IDLE accepts moves, submits and the quit, settings
 * and streamer menus. Each new transition stops the coroutine held in _transitionRoutine first, so
 * at most one transition started here runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class MainMenu_Wheel : SimpleMenu<MainMenu_Wheel>
    {
        [Header("References")]
        public GameObject mainPanel;

        /// <summary>
        /// These are Rewired action names checked on the system player, and OnUpdate polls only the
        /// left, right and submit names.
        /// </summary>
        [Header("Input Strings")]
        public string goCustomizationString = "UIGlobalSelectVikings";
        public string goCustomizationBossString = "UIGlobalSelectBoss";
        public string selectLeftString = "UIGlobalLeft";
        public string selectRightString = "UIGlobalRight";
        public string submitString = "UIGlobalSubmit";

        [Header("Time Tuning")]
        public float activateCustomizationTime = 1.0f;
        public float fadeScreenTime = 1.0f;

        /// <summary>
        /// When false, OnUpdate returns before polling input, so the selection changes only through
        /// OnExternalSelect.
        /// </summary>
        public bool useInputToRotate = false;

        /// <summary>
        /// Indexed with _selectedWheelIdx in step with the manager's wheelOptions, so it needs at
        /// least as many entries as there are options.
        /// </summary>
        public List<Button> buttons;

        /// <summary>
        /// Called with the new index whenever the selection changes, whether by input or by
        /// OnExternalSelect. A null value means there is no listener.
        /// </summary>
        public Action<int> OnSelection;

        /// <summary>
        /// Set on activation and never cleared in this class. OnUpdate ignores all input until it
        /// is true.
        /// </summary>
        public bool InputReady { get; protected set; } = false;

        public int _selectedWheelIdx;

        /// <summary>
        /// The cast throws InvalidCastException if the current MenuManager is not a
        /// MainMenuManager.
        /// </summary>
        private List<MenuWheelOption> WheelOptions
        {
            get { return ((MainMenuManager)MenuManager.Instance).wheelOptions; }
        }

        /// <summary>
        /// GoCustomization sets GOING_CUSTOM, which blocks a second request. A submit sets
        /// ACTIVATING_WHEEL, and the activation routine sets it back to IDLE only when the
        /// activation opens nothing.
        /// </summary>
        enum MenuStates
        {
            IDLE,
            GOING_CUSTOM,
            ACTIVATING_WHEEL,
        }

        private MenuStates _menuState;

        private Coroutine _transitionRoutine;

        /// <summary>
        /// The pedestal needs user and storage data, so it is built at once if the data is ready,
        /// or otherwise after PedestalRoutine's wait.
        /// </summary>
        void Start()
        {
            if(DataReady())
            {
                ActivatePedestal();
            }
            else
            {
                StartCoroutine(PedestalRoutine());
            }
        }

        IEnumerator PedestalRoutine()
        {
            yield return new WaitUntil(() => DataReady());
            yield return null;
            ActivatePedestal();
        }

        /// <summary>
        /// Both the platform's user list and its storage must be ready. GoCustomization also
        /// refuses to run until this holds.
        /// </summary>
        private bool DataReady()
        {
            return PlatformManager.Instance.Users != null && PlatformManager.Instance.Storage.IsReady();
        }

        private void ActivatePedestal()
        {
            CustomizationPedestalViking.Instance.InitialiseDisplayGeometry(ProgressionManager.PlayerProgressionData.selectedVikAvatarType);
        }

        /// <summary>
        /// Resetting to IDLE and showing the panel undoes what CustomRoutine and a finished wheel
        /// activation leave behind when this menu is activated again.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            InputReady = true;
            _menuState = MenuStates.IDLE;
            mainPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// The loop selects only the button whose index equals _selectedWheelIdx, so an index
        /// outside the option count selects nothing instead of throwing.
        /// </summary>
        public override void AutoSelect(bool state)
        {
            base.AutoSelect(state);

            if (state)
            {
                for (int i = 0; i < ((MainMenuManager)MenuManager.Instance).wheelOptions.Count; i++)
                {
                    if (i == this._selectedWheelIdx)
                        buttons[i].Select();
                }
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        /// <summary>
        /// Unlike the input path, this neither checks nor changes _menuState. It always restarts
        /// the activation and cancels any running transition.
        /// </summary>
        public void OnExternalSelect(int selectionIdx)
        {
            buttons[selectionIdx].Select();
            _selectedWheelIdx = selectionIdx;

            if (OnSelection != null)
            {
                OnSelection(_selectedWheelIdx);
            }

            if (_transitionRoutine != null)
            {
                StopCoroutine(_transitionRoutine);
            }
            _transitionRoutine = StartCoroutine(DoubleWheelActivationRoutine());
        }

        public void OnTryExitGame()
        {
            if (_menuState == MenuStates.IDLE)
                QuitPromptMenu.Show();
        }

        public void OnSettingsMenu()
        {
            if (_menuState == MenuStates.IDLE)
                SettingsMenu.Show();
        }

        public void OnStreamerMenu()
        {
            if (_menuState == MenuStates.IDLE)
                StreamerSettingsMenu.Show();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (!InputReady)
                return;

            if (!useInputToRotate)
                return;

            switch (_menuState)
            {
                case MenuStates.IDLE:
                    // A submit moves the state to ACTIVATING_WHEEL, which blocks further moves and
                    // the menu buttons until WheelActivationRoutine returns it to IDLE or
                    // OnActivate runs.
                    if (ReInput.players.GetSystemPlayer().GetButtonDown(submitString))
                    {
                        _menuState = MenuStates.ACTIVATING_WHEEL;
                        if (_transitionRoutine != null)
                        {
                            StopCoroutine(_transitionRoutine);
                        }
                        _transitionRoutine = StartCoroutine(WheelActivationRoutine());
                    }

                    else if (ReInput.players.GetSystemPlayer().GetButtonDown(selectLeftString))
                    {
                        // Adding Count before subtracting keeps the left operand non-negative, so
                        // the modulo wraps. With 4 options, index 0 becomes (4 + 0 - 1) % 4 = 3.
                        _selectedWheelIdx = ((WheelOptions.Count + _selectedWheelIdx) - 1) % WheelOptions.Count;
                        if (OnSelection != null)
                        {
                            OnSelection(_selectedWheelIdx);
                        }
                        _RefreshSelection();
                        buttons[_selectedWheelIdx].Select();

                        // Every select trigger is reset before the new one is set, so a quick
                        // series of moves leaves only the latest trigger pending on the animator.
                        if (((MainMenuManager)MenuManager.Instance).wheelAnim != null)
                        {
                            for (int i = 0; i < WheelOptions.Count; i++)
                            {
                                ((MainMenuManager)MenuManager.Instance).wheelAnim.ResetTrigger(WheelOptions[i].animTrigSelect);
                            }
                            ((MainMenuManager)MenuManager.Instance).wheelAnim.SetTrigger(WheelOptions[_selectedWheelIdx].animTrigSelect);
                        }
                    }

                    else if (ReInput.players.GetSystemPlayer().GetButtonDown(selectRightString))
                    {
                        // With 4 options, index 3 becomes (3 + 1) % 4 = 0.
                        _selectedWheelIdx = (_selectedWheelIdx + 1) % WheelOptions.Count;
                        if (OnSelection != null)
                        {
                            OnSelection(_selectedWheelIdx);
                        }
                        _RefreshSelection();
                        buttons[_selectedWheelIdx].Select();

                        if (((MainMenuManager)MenuManager.Instance).wheelAnim != null)
                        {
                            for (int i = 0; i < WheelOptions.Count; i++)
                            {
                                ((MainMenuManager)MenuManager.Instance).wheelAnim.ResetTrigger(WheelOptions[i].animTrigSelect);
                            }
                            ((MainMenuManager)MenuManager.Instance).wheelAnim.SetTrigger(WheelOptions[_selectedWheelIdx].animTrigSelect);
                        }
                    }


                    break;
                case MenuStates.GOING_CUSTOM:



                    break;

                case MenuStates.ACTIVATING_WHEEL:

                    break;
            }
        }

        /// <summary>
        /// Resets every select trigger except the chosen one, raises the animator speed to 1.4 and
        /// sets the chosen select trigger. It then runs WheelActivationRoutine from within this
        /// coroutine.
        /// </summary>
        private IEnumerator DoubleWheelActivationRoutine()
        {
            if (((MainMenuManager)MenuManager.Instance).wheelAnim != null)
            {
                for (int i = 0; i < WheelOptions.Count; i++)
                {
                    if (this._selectedWheelIdx != i)
                    {
                        ((MainMenuManager)MenuManager.Instance).wheelAnim.ResetTrigger(WheelOptions[i].animTrigSelect);
                    }
                }
                ((MainMenuManager)MenuManager.Instance).wheelAnim.speed = 1.4f;
                ((MainMenuManager)MenuManager.Instance).wheelAnim.SetTrigger(WheelOptions[_selectedWheelIdx].animTrigSelect);
            }
            yield return WheelActivationRoutine();
        }

        private IEnumerator WheelActivationRoutine()
        {
            //We have to wait for one frame so that the animator itself has time to:
            //  1. Refresh the list of triggers
            //  2. Process that we need a new state, which occurs at the end of the frame
            //The code below relies on the exact pipeline of the animator, so don't call it too early in the frame.
            if (((MainMenuManager)MenuManager.Instance).wheelAnim != null)
            {
                ((MainMenuManager)MenuManager.Instance).wheelAnim.SetTrigger(WheelOptions[_selectedWheelIdx].animTrigActivate);
            }
            yield return null;

            // The action is read after the frame wait, from whichever index is selected at that
            // point.
            MenuWheelAction waitCase = WheelOptions[_selectedWheelIdx].wheelAction;

            switch (waitCase)
            {
                case MenuWheelAction.PLAY_LOCAL:
                    PlayMenu.Show(false);
                    break;
                case MenuWheelAction.PLAY_ONLINE:
                    // If the lobby game state is already active, nothing is opened and the wheel
                    // goes back to IDLE.
                    if (Game.GameState<GameStateLobby>.IsActive)
                    {
                        // Only ACTIVATING_WHEEL is rolled back, so a GOING_CUSTOM state started in
                        // the meantime is kept.
                        if (_menuState == MenuStates.ACTIVATING_WHEEL)
                            _menuState = MenuStates.IDLE;
                        yield break;
                    }

                    // Outside the lobby, the online option only clears the custom-mode request
                    // here, and this routine shows no menu for it.
                    GameManagers.ModeManager.RequestCustomMode = false;
                    break;
                case MenuWheelAction.CAMPAIGN:
                    ItemCampaign curCampaign = GameManagers.Progression.Campaign.Current;
                    // A missing campaign, or a status other than PLAY or REPLAY, sends the wheel
                    // back to IDLE. PLAY and REPLAY leave the state as it is.
                    if (curCampaign != null)
                    {
                        switch (curCampaign.GetStatus())
                        {
                            case ItemCampaign.Status.PLAY:
                                curCampaign.Play();
                                break;
                            case ItemCampaign.Status.REPLAY:
                                SimpleMenu<ReplayCampaignMenu>.Show();
                                break;
                            // A campaign whose status is neither PLAY nor REPLAY opens nothing.
                            default:
                                if (_menuState == MenuStates.ACTIVATING_WHEEL)
                                    _menuState = MenuStates.IDLE;
                                yield break;
                        }
                    }
                    else if (_menuState == MenuStates.ACTIVATING_WHEEL)
                    {
                        _menuState = MenuStates.IDLE;
                    }

                    break;
                // PLAY_LOCAL and the actions without a case here leave _menuState unchanged, so
                // after a submit the state stays ACTIVATING_WHEEL until OnActivate resets it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Ignored while already going to customization, before user data is ready, or when the
        /// user owns no avatar card items. The int is cast to PlayerFaction. Values other than BOSS
        /// and HERO skip character selection and the event, but the routine still hides the panel
        /// and opens the inventory.
        /// </summary>
        public void GoCustomization(int playerFaction)
        {
            if (_menuState == MenuStates.GOING_CUSTOM || !DataReady())
                return;

            if (GameManagers.Inventory.GetUserItems().GetItems<ItemAvatarCard>().Count == 0)
                return;

            _menuState = MenuStates.GOING_CUSTOM;
            SoundManager.Play(SoundManager.UIEvent.Select);

            if (_transitionRoutine != null)
            {
                StopCoroutine(_transitionRoutine);
            }
            _transitionRoutine = StartCoroutine(CustomRoutine((PlayerFaction)playerFaction));
        }

        /// <summary>
        /// Hides the wheel panel, selects the saved avatar type for the faction and fires the
        /// manager's matching event. After activateCustomizationTime of scaled time it opens the
        /// inventory menu.
        /// </summary>
        IEnumerator CustomRoutine(PlayerFaction faction)
        {
            mainPanel.gameObject.SetActive(false);
            switch (faction)
            {
                case PlayerFaction.BOSS:
                    ProgressionManager.SelectCharacter(PlayerFaction.BOSS, ProgressionManager.PlayerProgressionData.selectedBossAvatarType, true);
                    ((MainMenuManager)MenuManager.Instance).goCustomBoss.Invoke();
                    break;
                case PlayerFaction.HERO:
                    ProgressionManager.SelectCharacter(PlayerFaction.HERO, ProgressionManager.PlayerProgressionData.selectedVikAvatarType, true);
                    ((MainMenuManager)MenuManager.Instance).goCustomViking.Invoke();
                    break;
            }

            yield return new WaitForSeconds(activateCustomizationTime);
            SimpleMenu<InventoryMenu>.Show();
        }
    }
}
