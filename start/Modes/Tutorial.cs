using TalviNix.Assets;
using TalviNix.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The tutorial (data/mode_tutorial.json, data/components_tutorial.json): the tutorial room (its CreateGame
    /// activates GameStateTutorial) and the managers package with the mode, its characters and, for each faction, the
    /// chain of its lessons (one lesson of one step, played by the faction's character, its panel showing the step's
    /// text); the match assets: the menu manager the mode makes at INIT with the menus it opens (the HUD with its
    /// countdown, the loading screen, the chapters menu, the finish menu, the pause menu and its help, the lessons'
    /// panel), the camera rig (a game camera), the effects manager and the end cutscenes (the curtain only). The players' characters get the factions' controllers. The tutorial is played on a Boss vs
    /// Vikings arena (its game and host maps).
    /// </summary>
    public static class Tutorial
    {
        public const string Name = "Tutorial";

        public static void Register()
        {
            var mode = Modes.Add<BossVsVikingsTutorialMode>(Name, typeof(TutorialGameRoom),
                typeof(TutorialCharacters), typeof(TutorialFaction), typeof(TutorialFaction));
            _PlayerControllers();
            TutorialFaction[] factions = mode.GetComponents<TutorialFaction>();
            _Lessons(factions[0], PlayerFaction.HERO, "Viking");
            _Lessons(factions[1], PlayerFaction.BOSS, "Boss");

            var assets = GameData.Asset<MatchAssets>(mode.assets.asset.name);
            assets.hudManager = _MenuManager();
            GameObject rig = SceneContent.Prefab("TutorialCameraRig");
            SceneContent.Child(rig, "GameCamera", typeof(Camera), typeof(GameCamera));
            assets.cameraRig = Modes.PlatformAsset(rig);
            assets.fxManager = SceneContent.Prefab("TutorialFxManager", typeof(GameFxManager));
            assets.heroCinematic = Modes.PlatformAsset(_Curtain("TutorialHeroWinCinematic"));
            assets.bossCinematic = Modes.PlatformAsset(_Curtain("TutorialBossWinCinematic"));
        }

        /// <summary>
        /// The controllers of the player's characters (the character manager gives a human player the faction's
        /// controller, a bot its AI controller): the faction's controller with the input adapter that reads the player's
        /// Rewired actions (the hero's with its aim cursor).
        /// </summary>
        private static void _PlayerControllers()
        {
            var controllers = GameData.Asset<PlayerControllerConfiguration>("PlayerControllers");
            foreach (PlayerControllerConfiguration.Prefabs prefabs in controllers.players)
            {
                if (prefabs.controllerPrefab != null) continue;
                if (prefabs.faction == PlayerFaction.BOSS)
                {
                    prefabs.controllerPrefab = SceneContent.Prefab("BossController", typeof(Rigidbody), typeof(CapsuleCollider),
                        typeof(BossController), typeof(BossControllerInput));
                }
                else
                {
                    prefabs.controllerPrefab = SceneContent.Prefab("HeroController", typeof(Rigidbody), typeof(CapsuleCollider),
                        typeof(HeroController), typeof(HeroLocalInput));
                    prefabs.controllerPrefab.GetComponent<HeroLocalInput>().fakeCursorTransform =
                        SceneContent.Child(prefabs.controllerPrefab, "Cursor", typeof(SpriteRenderer)).transform;
                }
            }
        }

        /// <summary>The faction's lessons: a chain (a child of the mode) of one lesson, whose one step the character plays.</summary>
        private static void _Lessons(TutorialFaction faction, PlayerFaction playerFaction, string character)
        {
            faction.faction = playerFaction;
            faction.sequenceChain = SceneContent.Child(faction.gameObject, character + "Lessons", typeof(GameSequenceChain))
                .GetComponent<GameSequenceChain>();

            GameObject lesson = SceneContent.Prefab(character + "Lesson", typeof(TutorialSequence));
            var sequence = lesson.GetComponent<TutorialSequence>();
            sequence.faction = playerFaction;
            sequence.titleId = "tutorial_" + character.ToLowerInvariant();
            sequence.characters = new[] { new TutorialSequence.SequenceCharacter { name = character } };
            var step = SceneContent.Child(lesson, "Step", typeof(TutorialStep)).GetComponent<TutorialStep>();
            step.introDelay = 1f;
            step.panelTextId = sequence.titleId + "_step";
            step.outroDelay = 1f;
            sequence.steps = new[] { step };
            faction.sequenceChain.sequencePrefabs = new[] { lesson };
        }

        /// <summary>
        /// The match's menu manager and the menus it makes: HUD, loading screen, chapters, finish (its replay, rematch
        /// and exit buttons), pause and help, and the lessons' panel.
        /// </summary>
        private static GameObject _MenuManager()
        {
            GameObject prefab = SceneContent.Prefab("TutorialMenuManager", typeof(MatchMenuManager));
            var manager = prefab.GetComponent<MatchMenuManager>();
            manager.menus.Add(_Hud());
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.Add(_ChaptersMenu());
            manager.menus.Add(PauseMenus.TutorialFinish());
            manager.menus.Add(PauseMenus.Tutorial());
            manager.menus.Add(PauseMenus.Help());
            manager.menus.AddRange(PauseMenus.Settings());
            manager.menus.Add(Screens.Menu<TutorialPanel>());
            return prefab;
        }

        /// <summary>The match HUD: its timer text and the countdown image (blank sprites).</summary>
        private static MatchHud _Hud()
        {
            GameObject prefab = SceneContent.Prefab("MatchHud", typeof(Canvas), typeof(MatchHud));
            var hud = prefab.GetComponent<MatchHud>();
            hud.timerText = SceneContent.Child(prefab, "Timer", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            hud.countdownImage = SceneContent.Child(prefab, "Countdown", typeof(Image)).GetComponent<Image>();
            hud.countdownSet = GameData.Asset<SpriteSet>("CountdownSprites");
            return hud;
        }

        /// <summary>The chapters menu as the tutorial opens it, collapsed: the group of its viking and boss tutorial buttons.</summary>
        private static TutorialChaptersMenu _ChaptersMenu()
        {
            GameObject prefab = SceneContent.Prefab("TutorialChaptersMenu", typeof(Canvas), typeof(TutorialChaptersMenu));
            var menu = prefab.GetComponent<TutorialChaptersMenu>();
            menu.collapsedGroup = SceneContent.Child(prefab, "Collapsed");
            return menu;
        }

        /// <summary>The end cutscene the tutorial plays as curtain only: its curtain (blank), camera and action.</summary>
        private static GameObject _Curtain(string name)
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(EndGameCutscene), typeof(Action));
            var cutscene = prefab.GetComponent<EndGameCutscene>();
            cutscene.mainParent = SceneContent.Child(prefab, "Main");
            cutscene.curtainParent = SceneContent.Child(prefab, "Curtain").transform;
            cutscene.curtainCam = SceneContent.Child(prefab, "CurtainCamera", typeof(Camera)).GetComponent<Camera>();
            cutscene.endGameCourtainPrefab = SceneContent.Prefab(name + "Curtain");
            cutscene.courtainAction = prefab.GetComponent<Action>();
            return prefab;
        }
    }
}
