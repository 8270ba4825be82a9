using TalviNix.Gameplay;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The intro (data/mode_intro.json, data/components_intro.json), the mode of the campaign item (data/items.json):
    /// the single-player room (it launches the mode with no lobby map) and the managers package with the mode, its
    /// characters (the player's hero and the boss, an AI) and the chain of the campaign's chapters; the match assets
    /// (the menu manager INIT makes, with the HUD and its countdown, the loading screen and the pause menu; the arena's camera rig,
    /// effects manager and match prefabs); and the story scene the mode loads after a lost chapter (its menu manager,
    /// with the loading screen the next LOAD fades in and the story's pause menu) and its sound. The chapters are played on a Boss vs Vikings arena (its game
    /// and host maps).
    /// </summary>
    public static class BossVsVikingsIntro
    {
        public const string Name = "BossVsVikingsIntro";

        public static void Register()
        {
            var mode = Modes.Add<BossVsVikingsIntroMode>(Name, typeof(SinglePlayerGameRoom),
                typeof(CharacterCollection), typeof(GameSequenceChain));
            mode.GetComponent<CharacterCollection>().characters = new[]
            {
                new CharacterCollection.Character { name = "Player", faction = PlayerFaction.HERO, description = new CharacterDescription { avatarId = 1 } },
                new CharacterCollection.Character { name = "Boss", faction = PlayerFaction.BOSS, description = new CharacterDescription { avatarId = 1 }, aiLevel = 1 },
            };

            var campaign = GameData.Asset<Inventory.CampaignInfo>("Item_Campaign");
            var chapters = new GameObject[campaign.chaptersCount + 1];
            for (int i = 0; i < chapters.Length; i++) chapters[i] = _Chapter(i);
            mode.GetComponent<GameSequenceChain>().sequencePrefabs = chapters;

            _HeroController();

            // The arena's camera rig, effects manager and match prefabs are those of Boss vs Vikings.
            var assets = GameData.Asset<MatchAssets>(mode.assets.asset.name);
            var arenaAssets = GameData.Asset<MatchAssets>("MatchAssets_" + BossVsVikings.Name);
            assets.cameraRig = arenaAssets.cameraRig;
            assets.fxManager = arenaAssets.fxManager;
            assets.manifests = arenaAssets.manifests;
            assets.hudManager = _MenuManager();

            var story = new SceneContent(mode.storyScene);
            var storyMenus = story.Add("IntroStoryMenuManager", typeof(IntroStoryMenuManager)).GetComponent<IntroStoryMenuManager>().menus;
            storyMenus.Add(Modes.LoadingScreen());
            storyMenus.Add(PauseMenus.IntroStory());
            // The story's sound (background and effects), which its pause menu pauses.
            Screens.Fill(story.Add("StoryAudio", typeof(AudioCutsceneHandler)).GetComponent<AudioCutsceneHandler>());
            story.Register();
        }

        /// <summary>
        /// The controller the character manager gives the player's hero (a human player; a bot gets the AI controller):
        /// the hero's controller with the input adapter that reads the player's Rewired actions, and its aim cursor.
        /// </summary>
        private static void _HeroController()
        {
            var controllers = GameData.Asset<PlayerControllerConfiguration>("PlayerControllers");
            PlayerControllerConfiguration.Prefabs hero = controllers.players.Find(p => p.faction == PlayerFaction.HERO);
            if (hero.controllerPrefab != null) return;
            hero.controllerPrefab = SceneContent.Prefab("HeroController", typeof(Rigidbody), typeof(CapsuleCollider),
                typeof(HeroController), typeof(HeroLocalInput));
            hero.controllerPrefab.GetComponent<HeroLocalInput>().fakeCursorTransform =
                SceneContent.Child(hero.controllerPrefab, "Cursor", typeof(SpriteRenderer)).transform;
        }

        /// <summary>
        /// A chapter: the match step, which on play marks the player and the boss to be used; its fight is lost after a
        /// time: the object the mode's INIT enables (through the step's filter) ends the match as the boss's win once
        /// that time has passed (the mode then stops the chain, loads the story scene and plays the chapter again).
        /// </summary>
        private static GameObject _Chapter(int index)
        {
            GameObject chapter = SceneContent.Prefab("Chapter" + index, typeof(MatchSequence), typeof(GameObjectsFilter));
            GameObject start = SceneContent.Child(chapter, "OnPlay", typeof(SequenceInitiator));
            start.GetComponent<SequenceInitiator>().target = chapter;
            start.GetComponent<SequenceInitiator>().actions = new Action[] { _Use(start, "Player"), _Use(start, "Boss") };

            GameObject fight = SceneContent.Child(chapter, "Fight", typeof(TimedActionInitiator), typeof(EndMatchAction));
            fight.SetActive(false);
            var timer = fight.GetComponent<TimedActionInitiator>();
            timer.minTimer = timer.maxTimer = c_fightSeconds;
            timer.looping = false;
            fight.GetComponent<EndMatchAction>().result = MatchMode.MatchResult.BOSS_WIN;
            timer.actions = new Action[] { fight.GetComponent<EndMatchAction>() };
            chapter.GetComponent<GameObjectsFilter>().enabledObjects = new[] { fight };
            return chapter;
        }

        /// <summary>Seconds from INIT (the countdown included) to the end of a chapter's match.</summary>
        private const float c_fightSeconds = 20f;

        private static Action _Use(GameObject parent, string character)
        {
            var action = SceneContent.Child(parent, "Use" + character, typeof(UseCharacterAction)).GetComponent<UseCharacterAction>();
            action.characterName = character;
            return action;
        }

        /// <summary>The match's menu manager, which shows the HUD and the loading screen it is made with; the pause menu and its help.</summary>
        private static GameObject _MenuManager()
        {
            GameObject prefab = SceneContent.Prefab("IntroMenuManager", typeof(MatchMenuManager));
            var manager = prefab.GetComponent<MatchMenuManager>();
            manager.menus.Add(_Hud());
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.Add(PauseMenus.Match());
            manager.menus.Add(PauseMenus.Help());
            return prefab;
        }

        /// <summary>The match HUD: its timer text and the countdown image (blank sprites).</summary>
        private static MatchHud _Hud()
        {
            GameObject prefab = SceneContent.Prefab("IntroHud", typeof(Canvas), typeof(MatchHud));
            var hud = prefab.GetComponent<MatchHud>();
            hud.timerText = SceneContent.Child(prefab, "Timer", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            hud.countdownImage = SceneContent.Child(prefab, "Countdown", typeof(Image)).GetComponent<Image>();
            hud.countdownSet = GameData.Asset<SpriteSet>("CountdownSprites_Intro");
            return hud;
        }
    }
}
