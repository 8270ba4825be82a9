/*
 * Drives the title screen. It shows the menu's panels, routes buttons to the campaign, local play,
 * online play, customization and other menus, and reacts to player service status. Activation
 * subscribes _FabCheck to the player check event and deactivation removes it, so the news group,
 * the redeem group and the notification blink follow authentication while the menu is open. On
 * Start, a coroutine waits for platform data before setting up the hero pedestal. Both that path
 * and _FabCheck can open the welcome menu when news or loot is pending. Customization runs as a
 * killable Job that plays the close animation, waits, then opens the inventory.
 */
using TalviNix.Utils;
using TalviNix.UI;
using TalviNix.Game;
using TalviNix.Progression;
using TalviNix.Inventory;
using TalviNix.Gameplay; //for action

using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class MainMenu : SimpleMenu<MainMenu>
    {
        
        [Header("References")]
        public GameObject mainPanel;
        public GameObject upperButtonsGroup;        
        public GameObject lowerButtonsGroup;
        public GameObject playCampaignSingle;
        public GameObject playfabNewsGroup;
        public GameObject playfabRedeemGroup;
        public AnimatorEventObjectEnabler objectEnabler;

        [Header("Social")]
        public GameObject discordButton;
        public GameObject websiteButton;


        public FriendPanel currentPlayerStatus;

        [Header("Social and News")]
        public Action notificationBlink;

        [Header("Time Tuning")]
        public float activateCustomizationTime = 1.0f;
        public float fadeScreenTime = 1.0f;
        public float networkDownMessageTime = 2.0f;

        private Coroutine _transitionRoutine;
        /// <summary>
        /// Holds the running customization transition so a new request can kill the previous one
        /// before it starts.
        /// </summary>
        private Job _transitionJob;

        public override void OnActivate()
        {
            base.OnActivate();

            mainPanel.gameObject.SetActive(true);

            if (objectEnabler != null)
                objectEnabler.OnAnimatorEvent("Open");

            bool campaignUnlocked = true; //only hide if not in Campaign (full) mode
            // With campaignUnlocked fixed at true, both button groups are shown and the single
            // campaign button stays hidden.
            upperButtonsGroup.SetActive(campaignUnlocked);
            lowerButtonsGroup.SetActive(campaignUnlocked);
            playCampaignSingle.SetActive(!campaignUnlocked);

            // The service-backed groups are hidden until authentication. _FabCheck shows them
            // again once the player check reports an authenticated user.
            if (!GameManagers.PlayFab.Authenticated)
            {
                if (playfabNewsGroup != null) playfabNewsGroup?.SetActive(false);
                if (playfabRedeemGroup != null) playfabRedeemGroup?.SetActive(false);
            }

            _UpdateBlinkStatus();

            // Added on every activation and removed in OnDeactivate. The pair must stay balanced,
            // or the handler would run more than once per check.
            GameManagers.PlayFab.OnPlayerCheck += _FabCheck;

        }

        protected void _FabCheck()
        {
            base.OnUpdate();
            if (GameManagers.PlayFab.Authenticated)
            {
                _UpdateBlinkStatus();
                if (playfabNewsGroup != null) playfabNewsGroup?.SetActive(true);
                if (playfabRedeemGroup != null) playfabRedeemGroup?.SetActive(true);

                // The welcome menu opens only when there is new news or pending loot and it has
                // not been opened yet.
                if (GameManagers.PlayFab.NewNews || GameManagers.PlayFab.PendingLoot)
                {
                    if (!GameManagers.PlayFab.WelcomeScreenFirstOpened)
                    {
                        SimpleMenu<WelcomeMenu>.Show();
                    }
                }
            }
        }

        private void _UpdateBlinkStatus()
        {
            if (notificationBlink != null)
            {
                // Blinks only for an authenticated player with news or pending loot; every other
                // case stops the blink.
                if (GameManagers.PlayFab.Authenticated && (GameManagers.PlayFab.NewNews || GameManagers.PlayFab.PendingLoot))
                {
                    notificationBlink.Run();
                }
                else
                {
                    notificationBlink.Stop();
                }
            }
        }

        private void Start()
        {
            StartCoroutine(PedestalRoutine());
        }

        private IEnumerator PedestalRoutine()
        {
            // This waits frame by frame until the data is ready; _ActivatePedestal runs
            // after that.
            while(!DataReady())
                yield return null;

            _ActivatePedestal();

            // Without a player service manager the welcome check is skipped, although the pedestal
            // has already been set up.
            if (GameManagers.PlayFab == null)
                yield break;

            if (GameManagers.PlayFab.Authenticated)
            {
                if (GameManagers.PlayFab.NewNews || GameManagers.PlayFab.PendingLoot)
                {
                    if (!GameManagers.PlayFab.WelcomeScreenFirstOpened)
                    {
                        SimpleMenu<WelcomeMenu>.Show();
                    }
                }
            }
        }

        private bool DataReady()
        {
            // Ready once platform users exist and storage reports ready.
            return PlatformManager.Instance.Users != null && PlatformManager.Instance.Storage.IsReady();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            GameManagers.PlayFab.OnPlayerCheck -= _FabCheck;
        }

        public void OnOpenDiscord()
        {
            Application.OpenURL("https://discord.gg/INVITE_CODE");
            GameManagers.Analytics.SendOpenSocial("Discord");
        }

        public void OnOpenWebsite()
        {
            Application.OpenURL("https://www.game.example/");
            GameManagers.Analytics.SendOpenSocial("Website");
        }

        public void GoToValhalla()
        {
            ProgressionManager.SetCurrentLocation(TravelDestinations.VALHALLA);
            GameState<GameStateCampaign>.Activate();
        }

        public void PlayCampaign()
        {
            ItemCampaign campaign = GameManagers.Progression.Campaign.Current;
            if (campaign != null)
            {
                // PLAY fades in the loading screen, sends the start event and launches the
                // campaign. REPLAY opens a confirmation menu. Any other status, or no current
                // campaign, does nothing.
                switch (campaign.GetStatus())
                {
                    case ItemCampaign.Status.PLAY:
                        LoadingScreenMenu.FadeIn();
                        GameManagers.Analytics.SendCampaignStart(campaign.info.name);
                        campaign.Play();
                        break;
                    case ItemCampaign.Status.REPLAY:
                        SimpleMenu<ReplayCampaignMenu>.Show();
                        break;
                    default:
                        break;
                }
            }
        }

        public void PlayLocal()
        {
            PlayMenu.Show(false);
        }

        public void PlayOnline()
        {
            // Online access is requested first. On success the match browser opens; on failure a
            // disconnect message is shown for networkDownMessageTime seconds.
            PlatformManager.Instance.Network.RequestOnlineAccess(false, _LaunchGameBrowser, _NetworkNotAvailable);
        }

        public void PlayQuickMatch()
        {
            PlatformManager.Instance.Network.RequestOnlineAccess(false, _LaunchQuickMatch, _NetworkNotAvailable);
        }

        private void _LaunchGameBrowser()
        {
            Menu<MatchListMenu>.Open();
        }

        private void _LaunchQuickMatch()
        {
            SimpleMenu<QuickMatchMenu>.Show();
        }

        private void _NetworkNotAvailable(NetworkDisconnectReason reason)
        {
            SystemMenu<NetworkDisconnectMenu>.Show(NetworkDisconnectMenuParams.Create(reason, networkDownMessageTime));
        }

        /// <summary>
        /// The int comes from a UI callback and is cast to PlayerFaction. Nothing happens until the
        /// player owns at least one avatar card.
        /// </summary>
        public void GoCustomization(int playerFaction)
        {
            if (GameManagers.Inventory.GetUserItems().GetItems<ItemAvatarCard>().Count == 0)
                return; // Cannot Customize yet (No unlocked avatar)

            _BeginTransitionJob();
            void _BeginTransitionJob()
            {
                // Any earlier transition job is killed before the new one starts, so
                // _transitionJob holds a single job.
                if (_transitionJob != null)
                    _transitionJob.Kill();
                _transitionJob = new Job(CustomRoutine((PlayerFaction)playerFaction));
                _transitionJob.Start();
            }
        }

        
        IEnumerator CustomRoutine(PlayerFaction faction)
        {
            if (objectEnabler != null)
                objectEnabler.OnAnimatorEvent("Close");

            switch(faction)
            {
                case PlayerFaction.BOSS:
                    // Selects the saved avatar for the chosen faction and fires the matching event
                    // on the scene's menu manager, which must be a MainMenuManager for the cast to
                    // succeed. Factions other than BOSS and HERO go straight to the wait.
                    ProgressionManager.SelectCharacter(PlayerFaction.BOSS, ProgressionManager.PlayerProgressionData.selectedBossAvatarType, true);
                    ((MainMenuManager)MenuManager.Instance).goCustomBoss.Invoke();
                    GameManagers.Analytics.SendCustomAnalyticsEvent("menu_cust_boss");
                    break;
                case PlayerFaction.HERO:
                    ProgressionManager.SelectCharacter(PlayerFaction.HERO, ProgressionManager.PlayerProgressionData.selectedVikAvatarType, true);
                    ((MainMenuManager)MenuManager.Instance).goCustomViking.Invoke();
                    GameManagers.Analytics.SendCustomAnalyticsEvent("menu_cust_viking");
                    break;
            }


            // Time.time is scaled time, so this wait of activateCustomizationTime seconds
            // lengthens when the time scale drops and never ends at a time scale of 0.
            float t = Time.time;
            while(Time.time - t <= activateCustomizationTime)
            {
                yield return null;
            }

            SimpleMenu<InventoryMenu>.Show();
        }

        public void ShowSettingsMenu()
        {
            SimpleMenu<MainMenuPauseMenu>.Show();
        }

        public void ShowStreamerMenu()
        {
            SimpleMenu<StreamerSettingsMenu>.Show();
        }

        public void Quit()
        {
            SimpleMenu<QuitPromptMenu>.Show();
        }

        /// <summary>
        /// Back at the main menu asks before leaving the game rather than closing the menu.
        /// </summary>
        public override void OnBackPressed()
        {
            Quit();
        }

        public void ShowNews()
        {
            SimpleMenu<WelcomeMenu>.Show(WelcomeMenu.WelcomeMenuParam.Create(true, true));
        }

        public void ShowSecret()
        {
            SimpleMenu<SecretCodeMenu>.Show();
        }

        private void _ActivatePedestal()
        {
            // When no valid viking avatar is saved (zero or less), avatar type 2 is selected
            // before the pedestal geometry is built from the saved type.
            if (ProgressionManager.PlayerProgressionData.selectedVikAvatarType <= 0)
                ProgressionManager.SelectCharacter(PlayerFaction.HERO, 2, true);

            CustomizationPedestalViking.Instance.InitialiseDisplayGeometry(ProgressionManager.PlayerProgressionData.selectedVikAvatarType);
        }
    }
}
