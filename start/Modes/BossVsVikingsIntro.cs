using System.Collections;
using System.Linq;
using TalviNix.Gameplay;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The intro (data/mode_intro.json, data/components_intro.json), the mode of the campaign item (data/items.json):
    /// the single-player room (it launches the mode with no lobby map) and the managers package with the mode, its
    /// characters (the player's hero and the boss, an AI) and the chain of the story and the campaign's chapters; the match assets
    /// (the menu manager INIT makes, with the HUD and its countdown, the loading screen and the pause menu; the arena's camera rig,
    /// effects manager and match prefabs); and the story scene the story and a lost chapter load (its menu manager,
    /// with the loading screen the next LOAD fades in, the story's cutscene panel and pause menu) and its sound. The chapters are played on a Boss vs Vikings arena (its game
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
                new CharacterCollection.Character { name = "Player", faction = PlayerFaction.HERO, description = new CharacterDescription { avatarId = 1, abilityFlags = 0xff } },
                new CharacterCollection.Character { name = "Boss", faction = PlayerFaction.BOSS, description = new CharacterDescription { avatarId = 1 }, aiLevel = 1 },
            };

            // The chain: the story (at the campaign's chapter 0), then the chapters 1 to chaptersCount, each saving its
            // index in the chain, where the mode's first setup resumes; the chapters are unskippable, so a skip of the
            // story goes on to the next chapter.
            var campaign = GameData.Asset<Inventory.CampaignInfo>("Item_Campaign");
            var chain = mode.GetComponent<GameSequenceChain>();
            var sequences = new GameObject[campaign.chaptersCount + 1];
            sequences[0] = _Story(mode.storyScene);
            for (int i = 1; i < sequences.Length; i++) sequences[i] = _Chapter(i);
            chain.sequencePrefabs = sequences;
            chain.unskippableSequences = Enumerable.Range(1, campaign.chaptersCount).ToArray();
            // The last chapter won finishes the campaign: its progression saves the chapter past the last, after which
            // the campaign's item offers a replay.
            var finish = SceneContent.Child(sequences[campaign.chaptersCount], "OnCampaignWon", typeof(IntroProgression))
                .GetComponent<IntroProgression>();
            finish.triggerOnMatchEnd = true;
            finish.triggerResult = MatchMode.MatchResult.HERO_WIN;
            finish.chapterIndex = campaign.chaptersCount + 1;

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
            storyMenus.Add(Screens.Menu<CutscenePanel>());
            storyMenus.Add(PauseMenus.IntroStory());
            storyMenus.AddRange(PauseMenus.Settings());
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
        /// A chapter: the match step, which on play marks the player and the boss to be used and saves the campaign's
        /// progress at this chapter, and holds its fight's spawn points and its END sequence; its fight ends by the mode's rules (the boss's AI against the player's hero). When
        /// the heroes win, the step ends, so the chain plays the next chapter (after the last, the menu); when the boss
        /// wins, the mode stops the chain, loads the story scene and plays the chapter again.
        /// </summary>
        private static GameObject _Chapter(int index)
        {
            GameObject chapter = SceneContent.Prefab("Chapter" + index, typeof(MatchSequence), typeof(GameObjectsFilter));
            // Its fight's spawn points, which the step's filter enables at INIT (the mode forgets the arena's at RESET, and
            // the arena stays loaded after a win); the same points shown from the start are there for a won chapter's END,
            // during which this next chapter plays and puts the characters still there back on their points (each point
            // counts beside another chapter's or the arena's at its place).
            foreach (string name in new[] { "SpawnPoints", "EndSpawnPoints" })
            {
                GameObject spawns = SceneContent.Child(chapter, name);
                spawns.SetActive(name != "SpawnPoints");
                foreach (var (faction, z) in new[] { (PlayerFaction.HERO, -10f), (PlayerFaction.BOSS, 10f) })
                {
                    GameObject point = SceneContent.Child(spawns, faction + "Spawn", typeof(SpawnPoint));
                    point.GetComponent<SpawnPoint>().playerType = faction;
                    point.GetComponent<SpawnPoint>().ignorePositionOverlap = true;
                    point.transform.localPosition = new Vector3(0f, 0f, z);
                }
            }
            chapter.GetComponent<GameObjectsFilter>().enabledObjects = new[] { chapter.transform.Find("SpawnPoints").gameObject };
            GameObject start = SceneContent.Child(chapter, "OnPlay", typeof(SequenceInitiator), typeof(SaveChapterAction));
            start.GetComponent<SequenceInitiator>().target = chapter;
            start.GetComponent<SaveChapterAction>().chapterIndex = index;
            start.GetComponent<SequenceInitiator>().actions = new Action[]
            {
                _Use(start, "Player"), _Use(start, "Boss"), start.GetComponent<SaveChapterAction>(),
                SceneContent.Child(start, "ReadyPlayer", typeof(ReadyPlayerAction)).GetComponent<ReadyPlayerAction>(),
            };

            GameObject won = SceneContent.Child(chapter, "OnHeroesWin", typeof(MatchEndInitiator), typeof(SequenceAction));
            won.GetComponent<MatchEndInitiator>().triggerResult = MatchMode.MatchResult.HERO_WIN;
            won.GetComponent<SequenceAction>().target = chapter;
            won.GetComponent<SequenceAction>().play = false;
            won.GetComponent<MatchEndInitiator>().actions = new Action[] { won.GetComponent<SequenceAction>() };

            // Its END sequence (the mode clears the characters before it plays): a second's pause, then it ends.
            GameObject end = SceneContent.Child(chapter, "OnEnd", typeof(GameSequence), typeof(SetModeSequence), typeof(SequenceInitiator), typeof(ObjectStateAction));
            end.GetComponent<SetModeSequence>().sequenceComponent = end.GetComponent<GameSequence>();
            end.GetComponent<SetModeSequence>().state = MatchManager.State.END;
            GameObject pause = SceneContent.Child(end, "Pause", typeof(TimedActionInitiator), typeof(SequenceAction));
            pause.SetActive(false);
            var timer = pause.GetComponent<TimedActionInitiator>();
            timer.minTimer = timer.maxTimer = 1f;
            timer.looping = false;
            pause.GetComponent<SequenceAction>().target = end;
            timer.actions = new Action[] { pause.GetComponent<SequenceAction>() };
            end.GetComponent<ObjectStateAction>().target = pause;
            end.GetComponent<ObjectStateAction>().state = true;
            end.GetComponent<SequenceInitiator>().actions = new Action[] { end.GetComponent<ObjectStateAction>() };
            return chapter;
        }

        /// <summary>
        /// The story: it loads the story scene, whose cutscene panel plays its cutscene (faded in; after its minimum
        /// duration the fader's Continue button shows, whose click ends it); then the chain plays the next chapter.
        /// </summary>
        private static GameObject _Story(string scene)
        {
            GameObject story = SceneContent.Prefab("Story", typeof(CutsceneMasterSequence), typeof(GameSequenceChain));
            var master = story.GetComponent<CutsceneMasterSequence>();
            master.storyScene = scene;
            master.loadsStoryScene = true;
            master.chain = story.GetComponent<GameSequenceChain>();

            GameObject fader = SceneContent.Prefab("StoryFader", typeof(CanvasGroup), typeof(CanvasCutsceneFader));
            var skip = fader.GetComponent<CanvasCutsceneFader>();
            skip.fadeGroup = fader.GetComponent<CanvasGroup>();
            skip.skipButton = Screens.Button(fader, "Continue", skip.Skip);
            GameObject cutscene = SceneContent.Prefab("StoryCutscene", typeof(CanvasGroup), typeof(CanvasCutsceneSequence));
            var sequence = cutscene.GetComponent<CanvasCutsceneSequence>();
            sequence.faderPrefab = fader;
            sequence.textGroup = cutscene.GetComponent<CanvasGroup>();
            sequence.fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            master.chain.sequencePrefabs = new[] { cutscene };
            return story;
        }

        /// <summary>
        /// The player readies for the chapter (as a lobby slot's ready does) once its characters have joined and the match
        /// is in SETUP (after a won chapter the next one plays during END), which the mode waits for to load the arena.
        /// </summary>
        public class ReadyPlayerAction : Action
        {
            public override void Run()
            {
                StartCoroutine(_Ready());
            }

            private IEnumerator _Ready()
            {
                var characters = GameManagers.Match.Mode.GetComponent<CharacterCollection>();
                yield return new WaitUntil(() => characters.CharactersReady && GameManagers.Match.GetState() == MatchManager.State.SETUP);
                IGameRoomPlayer player = GameManagers.Room.FindLocalPlayer(p => p.IsHuman());
                GameManagers.Room.SetPlayerReady(player, false);
                GameManagers.Room.SetPlayerReady(player, true);
            }
        }

        private static Action _Use(GameObject parent, string character)
        {
            var action = SceneContent.Child(parent, "Use" + character, typeof(UseCharacterAction)).GetComponent<UseCharacterAction>();
            action.characterName = character;
            return action;
        }

        /// <summary>
        /// The match's menu manager, which shows the HUD and the loading screen it is made with; the pause menu and its help.
        /// The HUD is Boss vs Vikings' (the mode sends its life pool as that mode does): the bars, the countdown and the
        /// respawn button a dead hero of a life pool is brought back with.
        /// </summary>
        private static GameObject _MenuManager()
        {
            return Hud.MenuManager("IntroMenuManager", Hud.BossVsVikings(), PauseMenus.Match(lobby: false, campaignReset: true), PauseMenus.Help());
        }
    }
}
