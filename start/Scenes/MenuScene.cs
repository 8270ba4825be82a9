using TalviNix.Progression;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The main menu scene: its menu manager, which shows the main menu when it starts (made from the prefab in its
    /// list; the loading screen the menu and a single-player mode's launch fade in is there too, and the screens the
    /// main menu's buttons open, see MenuScreens), the scene's sounds, and the hero and boss pedestals the main menu
    /// and the customization screens set up.
    /// </summary>
    public static class MenuScene
    {
        public const string Name = "MainMenu";

        public static SceneContent Create()
        {
            var scene = new SceneContent(Name);
            var manager = scene.Add("MainMenuManager", typeof(MainMenuManager)).GetComponent<MainMenuManager>();
            InputScreens.AddControlsMenus(manager.menus);
            manager.menus.Add(_MainMenu());
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.Add(StreamerSettings.Menu());

            // The campaign's loading screen, which the campaign state fades in over the menu.
            manager.menus.Add(Campaign.LoadingScreen());
            GameObject pedestal = scene.Add("PedestalViking", typeof(CustomizationPedestalViking));
            pedestal.GetComponent<CustomizationPedestalViking>().rootGeometry = SceneContent.Child(pedestal, "Root").transform;
            OnlineScreens.AddToMenu(manager);

            // The screens the main menu's buttons open.
            manager.menus.Add(MenuScreens.PlayMenu());
            manager.menus.Add(MenuScreens.MainMenuPauseMenu());
            manager.menus.Add(MenuScreens.SettingsMenu());
            manager.menus.Add(MenuScreens.AudioSettingsMenu());
            manager.menus.Add(MenuScreens.VideoSettingsMenu());
            manager.menus.Add(MenuScreens.GamePrivacyMenu());
            manager.menus.Add(MenuScreens.RegionSelectMenu());
            manager.menus.Add(MenuScreens.HelpMenu());
            manager.menus.AddRange(MenuScreens.HelpPages());
            manager.menus.Add(MenuScreens.CreditsMenu());
            manager.menus.Add(MenuScreens.QuitPromptMenu());
            manager.menus.Add(MenuScreens.WelcomeMenu());
            manager.menus.Add(MenuScreens.NewsMenu());
            manager.menus.Add(MenuScreens.TournamentMenu());
            manager.menus.Add(MenuScreens.SecretCodeMenu());
            manager.menus.Add(MatchLoot.LootMenu());
            manager.menus.Add(MenuScreens.ReplayCampaignMenu());
            manager.menus.Add(MenuScreens.InventoryMenu());

            // The boss's pedestal, which the boss's customization sets up.
            GameObject bossPedestal = scene.Add("PedestalBoss", typeof(CustomizationPedestalBoss));
            bossPedestal.GetComponent<CustomizationPedestalBoss>().rootGeometry = SceneContent.Child(bossPedestal, "Root").transform;
            bossPedestal.GetComponent<CustomizationPedestalBoss>().rotatingGeometry = bossPedestal.GetComponent<CustomizationPedestalBoss>().rootGeometry;

            // The scene's sounds: its music and the mixer the sound manager sets the player's volumes on.
            GameObject sounds = scene.Add("SceneSounds", typeof(SceneSounds));
            sounds.GetComponent<SceneSounds>().musicSource = SceneContent.Child(sounds, "MenuMusic", typeof(AudioSource)).GetComponent<AudioSource>();
            sounds.GetComponent<SceneSounds>().masterMixer = new UnityEngine.Audio.AudioMixer { name = "MasterMixer" };

            return scene;
        }

        /// <summary>
        /// The main menu with the panel and button groups it shows and hides, and a button for each of its handlers: the
        /// play buttons above, customization, Valhalla, settings, streamer, news, secret code, quit and the social
        /// links below (the single campaign button shows when the groups hide).
        /// </summary>
        private static MainMenu _MainMenu()
        {
            var menu = Screens.Menu<MainMenu>(out GameObject prefab);
            menu.mainPanel = SceneContent.Child(prefab, "MainPanel");
            menu.upperButtonsGroup = SceneContent.Child(menu.mainPanel, "UpperButtons");
            menu.lowerButtonsGroup = SceneContent.Child(menu.mainPanel, "LowerButtons");
            menu.playCampaignSingle = Screens.Button(menu.mainPanel, "PlayCampaign", menu.PlayCampaign).gameObject;
            Screens.Button(menu.upperButtonsGroup, "Campaign", menu.PlayCampaign);
            Screens.Button(menu.upperButtonsGroup, "Play", menu.PlayLocal);
            Screens.Button(menu.upperButtonsGroup, "Online", menu.PlayOnline);
            Screens.Button(menu.upperButtonsGroup, "QuickMatch", menu.PlayQuickMatch);
            Screens.Button(menu.lowerButtonsGroup, "CustomizeViking", menu.GoCustomization, (int)PlayerFaction.HERO);
            Screens.Button(menu.lowerButtonsGroup, "CustomizeBoss", menu.GoCustomization, (int)PlayerFaction.BOSS);
            Screens.Button(menu.lowerButtonsGroup, "Valhalla", menu.GoToValhalla);
            Screens.Button(menu.lowerButtonsGroup, "Settings", menu.ShowSettingsMenu);
            Screens.Button(menu.lowerButtonsGroup, "Streamer", menu.ShowStreamerMenu);
            Screens.Button(menu.lowerButtonsGroup, "News", menu.ShowNews);
            Screens.Button(menu.lowerButtonsGroup, "Secret", menu.ShowSecret);
            Screens.Button(menu.lowerButtonsGroup, "Quit", menu.Quit);
            menu.websiteButton = Screens.Button(menu.lowerButtonsGroup, "Website", menu.OnOpenWebsite).gameObject;
            menu.discordButton = Screens.Button(menu.lowerButtonsGroup, "Discord", menu.OnOpenDiscord).gameObject;
            return menu;
        }
    }
}
