/*
 * Runs the inventory menu, which opens either normally or in a context limited to a set of item
 * providers. ShowContext stores that set in a static field before opening. OnActivate reads it to
 * hide the travel buttons and change tab access, pages ask ShowItemProvider whether an item's
 * provider belongs to the set, and OnDeactivate clears it after saving progression. Backing out
 * restores the avatar recorded on activation onto the customization pedestal, triggers the close
 * effects, then closes after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.UI;
using TalviNix.Game;
using TalviNix.Progression;


namespace TalviNix
{
    public class InventoryMenu : SimpleMenu<InventoryMenu>
    {
        public static ItemProvider[] ContextProviders => _contextProviders;

        /// <summary>
        /// Null means no context: every provider is shown and the travel buttons are available. The
        /// value stays set for as long as the menu is open.
        /// </summary>
        private static ItemProvider[] _contextProviders;

        /// <summary>
        /// Returns true for every provider when no context is set; otherwise true only if the
        /// provider is in the array. Example: with context {A, B}, A gives true and C gives false.
        /// </summary>
        public static bool ShowItemProvider(ItemProvider itemProvider)
        {
            if(_contextProviders==null)
            {
                return true;
            }
            return (Array.IndexOf(_contextProviders, itemProvider)!=-1);
        }

        public GameObject parentPanel;

        [Header("Buttons")]
        public Button valhallaButton, jotunheimButton;
        public GameObject buttonsPanel;
        public CurrencyPanel currencyPanel;
        public float deactivationTime = 1.5f;
        public AnimatorEventObjectEnabler objectEnabler;

        private PlayerFaction _selectedFaction = PlayerFaction.HERO;
        /// <summary>
        /// The avatar type current at activation; _RestoreLastCharacter reselects it when backing
        /// out.
        /// </summary>
        [HideInInspector] public int lastValidAvatarId = 0;
        private UIMenuTab _menuTab;

        protected override void Awake()
        {
            base.Awake();
            
            _menuTab = GetComponent<UIMenuTab>();
        }

        /// <summary>
        /// Does nothing if the menu is already open, so an open menu's context is never replaced.
        /// Passing null opens the menu with no context.
        /// </summary>
        public static void ShowContext(ItemProvider[] gods)
        {
            if(IsOpen())
            {
                return;
            }
            _contextProviders = gods;
            Open();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The faction must be read before SetButtonsState, which picks the travel button from
            // it.
            _selectedFaction = ProgressionManager.CurrentFaction;
            lastValidAvatarId = ProgressionManager.CurrentAvatarType;
            parentPanel.gameObject.SetActive(true);
            SetButtonsState(_contextProviders == null);

            bool isCurrentBoss = (_selectedFaction == PlayerFaction.BOSS);
            // In a context session, Abilities, Gods and Maps get false as their second argument
            // and Characters gets whether the faction is BOSS. The third argument is whether the
            // faction is BOSS in every call.
            if (_contextProviders != null)
            {
                _menuTab.SetTabAccess("Abilities", false, isCurrentBoss);
                _menuTab.SetTabAccess("Gods", false, isCurrentBoss);
                _menuTab.SetTabAccess("Maps", false, isCurrentBoss);
                _menuTab.SetTabAccess("Characters", _selectedFaction == PlayerFaction.BOSS, isCurrentBoss);
            }

            // Abilities gets this call for a BOSS faction whether or not a context is set.
            if(_selectedFaction == PlayerFaction.BOSS)
            {
                _menuTab.SetTabAccess("Abilities", false, isCurrentBoss);
            }

            if (currencyPanel)
            {
                currencyPanel.Refresh();
            }

            _menuTab.Show();
        }

        /// <summary>
        /// When value is true and no context is set, shows the panel with only the current
        /// faction's button (Jotunheim for BOSS, Valhalla for HERO). Any other case hides the panel
        /// and both buttons. A NONE faction gets the panel with neither button.
        /// </summary>
        public void SetButtonsState(bool value)
        {
            if(value && _contextProviders == null)
            {
                buttonsPanel.gameObject.SetActive(true);
                jotunheimButton.gameObject.SetActive(_selectedFaction == PlayerFaction.BOSS);
                valhallaButton.gameObject.SetActive(_selectedFaction == PlayerFaction.HERO);
            }
            else
            {
                buttonsPanel.gameObject.SetActive(false);
                jotunheimButton.gameObject.SetActive(false);
                valhallaButton.gameObject.SetActive(false);
            }
        }

        public override void OnDeactivate()
        {
            // Clearing the context after saving means the next Open without ShowContext shows
            // every provider again.
            base.OnDeactivate();
            PlatformManager.Instance.Storage.SaveProgression();
            _contextProviders = null;
        }

        /// <summary>
        /// Sets the destination from the faction recorded on activation and switches to the
        /// campaign state. Any other faction does nothing.
        /// </summary>
        public void GoToProgression()
        {
            switch (_selectedFaction)
            {
                case PlayerFaction.BOSS:
                    ProgressionManager.SetCurrentLocation(TravelDestinations.JOTUNHEIM);
                    GameState<GameStateCampaign>.Activate();
                    break;
                case PlayerFaction.HERO:
                    ProgressionManager.SetCurrentLocation(TravelDestinations.VALHALLA);
                    GameState<GameStateCampaign>.Activate();
                    break;
            }
        }

        public override void OnBackPressed()
        {
            StartCoroutine(GoBackRoutine());
        }

        /// <summary>
        /// The character restore and close effects run at once, and Close follows deactivationTime
        /// seconds later (1.5 by default).
        /// </summary>
        IEnumerator GoBackRoutine()
        {
            _RestoreLastCharacter();
            if(objectEnabler != null)
            {
                objectEnabler.OnAnimatorEvent("Close");
            }
            // Wheel selection is invoked only when the menu manager is a MainMenuManager.
            if(MenuManager.Instance)
            {
                MainMenuManager menuManager = MenuManager.Instance as MainMenuManager;
                if(menuManager)
                {
                    menuManager.goWheelSelection.Invoke();
                }
            }
            yield return new WaitForSeconds(deactivationTime);
            Close();
        }

        /// <summary>
        /// Reselects the avatar saved on activation, discarding any character change made while the
        /// menu was open. It then rebuilds the pedestal from that avatar's saved element ids and
        /// unfocuses and deactivates the pedestal.
        /// </summary>
        private void _RestoreLastCharacter()
        {
            ProgressionManager.SelectCharacter(ProgressionManager.CurrentFaction, lastValidAvatarId, false);

            // The element ids are copied into a new list before being passed to the pedestal.
            List<int> config = new List<int>(ProgressionManager.GetCurrentConfig(ProgressionManager.CurrentFaction, lastValidAvatarId).elementIds);
            switch(ProgressionManager.CurrentFaction)
            {
                case PlayerFaction.BOSS:
                    CustomizationPedestalBoss.Instance.InitialiseDisplayGeometry(ProgressionManager.CurrentAvatarType, false);
                    CustomizationPedestalBoss.Instance.PreviewDisplayGeometry(ProgressionManager.CurrentAvatarType, config);
                    CustomizationPedestalBoss.Instance.UnFocus();
                    CustomizationPedestalBoss.Instance.Deactivate();
                    break;
                case PlayerFaction.HERO:
                    CustomizationPedestalViking.Instance.InitialiseDisplayGeometry(ProgressionManager.CurrentAvatarType);
                    CustomizationPedestalViking.Instance.PreviewDisplayGeometry(ProgressionManager.CurrentAvatarType, config);
                    CustomizationPedestalViking.Instance.UnFocus();
                    CustomizationPedestalViking.Instance.Deactivate();

                    break;
            }
        }
    }
}
