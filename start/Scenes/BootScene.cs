using TalviNix.Assets;
using TalviNix.DevCon;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The scene the game starts in: the game state manager (its Start activates GameStateBoot) with the prefabs of its
    /// states, the asset and scene managers the boot loads scenes through, and the developer console, which wakes
    /// before the managers that register their commands with it.
    /// </summary>
    public static class BootScene
    {
        public const string Name = "Boot";

        public static SceneContent Create()
        {
            var scene = new SceneContent(Name);
            _AddDevConsole(scene);
            scene.Add("AssetManager", typeof(AssetManager));
            scene.Add("SceneManager", typeof(SceneManager));

            var states = scene.Add("GameStateManager", typeof(BossgardGameStateManager)).GetComponent<BossgardGameStateManager>();
            var boot = SceneContent.Prefab("GameStateBoot", typeof(GameStateBoot)).GetComponent<GameStateBoot>();
            boot.managersScene = ManagersScene.Name;
            boot.menuScene = MenuScene.Name;
            states.bootState = boot;
            var menu = SceneContent.Prefab("GameStateMenu", typeof(GameStateMenu)).GetComponent<GameStateMenu>();
            menu.menuScene = MenuScene.Name;
            menu.gameManagerScene = ManagersScene.Name;
            states.menuState = menu;
            states.campaignState = Campaign.State();
            return scene;
        }

        /// <summary>The console and its canvas: a scrolled log text, and an input field with its text.</summary>
        private static void _AddDevConsole(SceneContent scene)
        {
            GameObject root = scene.Add("DevConsole", typeof(DevConsole));
            var console = root.GetComponent<DevConsole>();
            GameObject canvas = SceneContent.Child(root, "Canvas", typeof(Canvas));
            console.consoleCanvas = canvas.GetComponent<Canvas>();
            GameObject scroll = SceneContent.Child(canvas, "Scroll", typeof(ScrollRect));
            console.scroll = scroll.GetComponent<ScrollRect>();
            console.consoleText = SceneContent.Child(scroll, "Log", typeof(Text)).GetComponent<Text>();
            GameObject input = SceneContent.Child(canvas, "Input", typeof(InputField));
            console.consoleInput = input.GetComponent<InputField>();
            console.inputText = SceneContent.Child(input, "Text", typeof(Text)).GetComponent<Text>();
        }
    }
}
