using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The main menu scene: its menu manager, which shows the main menu when it starts (made from the prefab in its
    /// list; the loading screen the menu and a single-player mode's launch fade in is there too), and the hero pedestal
    /// the main menu sets up.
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

            GameObject pedestal = scene.Add("PedestalViking", typeof(CustomizationPedestalViking));
            pedestal.GetComponent<CustomizationPedestalViking>().rootGeometry = SceneContent.Child(pedestal, "Root").transform;
            Modes.AddLaunchers(scene);
            return scene;
        }

        /// <summary>The main menu with the panel and button groups it shows and hides.</summary>
        private static MainMenu _MainMenu()
        {
            GameObject prefab = SceneContent.Prefab("MainMenu", typeof(Canvas), typeof(MainMenu));
            var menu = prefab.GetComponent<MainMenu>();
            menu.mainPanel = SceneContent.Child(prefab, "MainPanel");
            menu.upperButtonsGroup = SceneContent.Child(menu.mainPanel, "UpperButtons");
            menu.lowerButtonsGroup = SceneContent.Child(menu.mainPanel, "LowerButtons");
            menu.playCampaignSingle = SceneContent.Child(menu.mainPanel, "PlayCampaign");
            return menu;
        }
    }
}
