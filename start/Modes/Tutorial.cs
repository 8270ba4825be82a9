using TalviNix.Assets;
using TalviNix.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The tutorial (data/mode_tutorial.json, data/components_tutorial.json): the tutorial room (its CreateGame
    /// activates GameStateTutorial) and the managers package with the mode, its characters and, for each faction, the
    /// chain of its lessons (one lesson, played by the faction's character, of steps that each wait on the player's
    /// action, the panel showing the step's text and objective); the match assets: the menu manager the mode makes at
    /// INIT with the menus it opens (Boss vs Vikings' HUD, whose bars and respawn button the practice match uses, the
    /// loading screen, the chapters menu, the finish menu, the pause menu and its help, the lessons' panel), the camera
    /// rig (a game camera), the effects manager and the end cutscenes (the curtain only). The players' characters get the factions' controllers. The tutorial is played on a Boss vs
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

        /// <summary>
        /// The faction's lessons: a chain (a child of the mode) of one lesson, played by the character, whose steps each
        /// wait on an objective of the game's (the controller event the player's action sends): the viking moves, then
        /// attacks; the boss attacks, then strikes heavily. Each objective's line shows in the lessons' panel.
        /// </summary>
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
            sequence.steps = playerFaction == PlayerFaction.HERO
                ? new[] { _Step<HeroInputObjective>(lesson, "move", o => o.eventId = HeroAvatar.AvatarEvent.VelocityUpdate),
                          _Step<HeroInputObjective>(lesson, "attack", o => o.eventId = HeroAvatar.AvatarEvent.PrimaryAttack) }
                : new[] { _Step<BossInputObjective>(lesson, "attack", o => o.eventId = BossAvatar.AvatarEvent.PrimaryAttack),
                          _Step<BossInputObjective>(lesson, "heavyattack", o => o.eventId = BossAvatar.AvatarEvent.SecondaryAttack) };
            faction.sequenceChain.sequencePrefabs = new[] { lesson };
        }

        /// <summary>A step of the lesson (its text id the lesson's title and the step's name) and its one objective, a child.</summary>
        private static TutorialStep _Step<T>(GameObject lesson, string name, System.Action<T> set) where T : PlayerObjective
        {
            var step = SceneContent.Child(lesson, name, typeof(TutorialStep)).GetComponent<TutorialStep>();
            string textId = lesson.GetComponent<TutorialSequence>().titleId + "_" + name;
            step.introDelay = 1f;
            step.panelTextId = textId;
            step.outroDelay = 1f;
            step.botConfigs = new TutorialStep.BotConfiguration[0];
            var objective = SceneContent.Child(step.gameObject, "Objective", typeof(T)).GetComponent<T>();
            objective.conditions = new ObjectiveCondition[0];
            objective.objectiveTextId = textId + "_objective";
            objective.panel = Screens.Fill(SceneContent.Prefab("ObjectivePanel", typeof(PlayerObjectivePanel)).GetComponent<PlayerObjectivePanel>());
            set(objective);
            step.objectives = new PlayerObjective[] { objective };
            return step;
        }

        /// <summary>
        /// The match's menu manager and the menus it makes: HUD, loading screen, chapters, finish (its replay, rematch
        /// and exit buttons), pause and help, and the lessons' panel.
        /// </summary>
        private static GameObject _MenuManager()
        {
            GameObject prefab = SceneContent.Prefab("TutorialMenuManager", typeof(MatchMenuManager));
            var manager = prefab.GetComponent<MatchMenuManager>();
            manager.menus.Add(Hud.BossVsVikings());
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.Add(_ChaptersMenu());
            manager.menus.Add(PauseMenus.TutorialFinish());
            manager.menus.Add(PauseMenus.Tutorial());
            manager.menus.Add(PauseMenus.Help());
            manager.menus.AddRange(PauseMenus.Settings());
            manager.menus.Add(Screens.Menu<TutorialPanel>());
            return prefab;
        }

        /// <summary>
        /// The chapters menu: collapsed (as the tutorial opens it) its viking and boss tutorial buttons and exit;
        /// expanded (from the pause) a list for each faction, which the menu fills with a chapter row for each lesson (a
        /// button showing the lesson's title), and exit. Exit is the menu's back button.
        /// </summary>
        private static TutorialChaptersMenu _ChaptersMenu()
        {
            var menu = Screens.Menu<TutorialChaptersMenu>(out GameObject prefab);
            menu.collapsedGroup = SceneContent.Child(prefab, "Collapsed");
            Screens.Button(menu.collapsedGroup, "VikingTutorial", menu.OnVikingTutorial);
            Screens.Button(menu.collapsedGroup, "BossTutorial", menu.OnBossTutorial);
            // The system player's back presses it (the menu's back is its exit).
            Screens.SystemPress(Screens.Button(menu.collapsedGroup, "Exit", menu.OnExit), TalviNix.UI.MenuManager.c_backAction);
            menu.expandedGroup = SceneContent.Child(prefab, "Expanded");
            menu.chapters = new[] { _Chapters(menu.expandedGroup, PlayerFaction.HERO), _Chapters(menu.expandedGroup, PlayerFaction.BOSS) };
            Screens.SystemPress(Screens.Button(menu.expandedGroup, "Exit", menu.OnExit), TalviNix.UI.MenuManager.c_backAction);

            menu.chapterPrefab = SceneContent.Prefab("Chapter", typeof(Image), typeof(Button), typeof(TutorialChapter));
            var chapter = Screens.Fill(menu.chapterPrefab.GetComponent<TutorialChapter>());
            UnityEngine.Hosting.UnityEventTools.AddPersistentListener(menu.chapterPrefab.GetComponent<Button>().onClick, chapter.ChapterSelected);
            return menu;
        }

        private static TutorialChaptersMenu.FactionChapters _Chapters(GameObject expanded, PlayerFaction faction)
            => new TutorialChaptersMenu.FactionChapters { faction = faction,
                list = SceneContent.Child(expanded, faction + "Chapters", typeof(VerticalLayoutGroup)).GetComponent<VerticalLayoutGroup>() };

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
