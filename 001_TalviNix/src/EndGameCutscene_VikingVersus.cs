/*
 * Shows the winners of a versus match. Awake moves the cutscene onto a named transform of the map.
 * Presetup colours the banners and HUD by the winning team, scores the winning team's players, and
 * fills the podium places from highest score downwards, keeping the animators of spawned hero
 * avatars. After Play, CheerRoutine waits for Presetup, plays a team announcer, then triggers
 * "Cheer" on those animators in podium order after random delays. In free-for-all, only the first
 * animator cheers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class EndGameCutscene_VikingVersus : GameCutscene
    {
        [Header("Banners")]
        public TalviNix.Utils.TeamBanner[] banners;
        /// <summary>
        /// Team id used to colour the banners when the mode does not show team banners.
        /// </summary>
        public int ffaTeamId;

        [Header("Podium")]
        public Transform[] podiumPlaces;
        /// <summary>
        /// Played only when team 1 wins and team banners are shown; team2WinAnnouncer plays for
        /// team 2.
        /// </summary>
        public SoundManager.AnnouncerEvent team1WinAnnouncer;
        public SoundManager.AnnouncerEvent team2WinAnnouncer;

        [Header("Parameters")]
        public float startAnnouncerDelay = 1f;
        /// <summary>
        /// Total delay from the end of Presetup to the first cheer. CheerRoutine has already spent
        /// startAnnouncerDelay of it before the announcer.
        /// </summary>
        public float startCheerDelay = 1f;
        /// <summary>
        /// Bounds of the random pause before each cheer trigger.
        /// </summary>
        public float minCheerDelay = 0.1f;
        public float maxCheerDelay = 0.5f;
        /// <summary>
        /// Key looked up in the map's TransformsCollection to place the cutscene.
        /// </summary>
        public string mapNameTag = "VersusCutsceneLocation";

        private IMatchWithTeamScore _matchWithTeamScore;
        private IMatchWithPlayerScore _matchWithPlayerScore;
        /// <summary>
        /// Holds winning-team players and their scores. _SpawnHighestScorePlayer removes each
        /// player it picks.
        /// </summary>
        private Dictionary<IGameRoomPlayer, int> _scoreTable;
        /// <summary>
        /// Animators of spawned podium heroes, in podium order, which is also the order they cheer
        /// in.
        /// </summary>
        private List<Animator> _cheeringAnimators;
        /// <summary>
        /// Set at the end of Presetup; CheerRoutine waits on it before reading team and animator
        /// data.
        /// </summary>
        private bool _presetupComplete;
        private int _winningTeam;

        protected override void Awake()
        {
            base.Awake();
            TransformsCollection collection = GameManagers.Match.Mode.MapManager.GetComponent<TransformsCollection>();
            if (collection != null)
            {
                Transform spawnpoint = collection.GetTransform(mapNameTag);

                // If the map has no collection or no transform with that tag, the cutscene keeps
                // its scene position.
                if (spawnpoint != null)
                {
                    transform.SetParent(spawnpoint);
                    transform.Defaults();
                }
            }
        }
        
        protected override void Presetup()
        {
            base.Presetup();

            _matchWithTeamScore = GameManagers.Match.Mode as IMatchWithTeamScore;
            _matchWithPlayerScore = GameManagers.Match.Mode as IMatchWithPlayerScore;
            _scoreTable = new Dictionary<IGameRoomPlayer, int>();
            _cheeringAnimators = new List<Animator>();

            // TEAM BANNERS
            TalviNix.UI.SimpleMenu<TalviNix.UI.CutsceneHUD_MenuVersus>.Show();

            // Team matches colour by the winning team and show it on the HUD. Otherwise banners
            // use ffaTeamId and the HUD receives 0.
            if (_matchWithTeamScore.ShowTeamBanners)
            {
                _winningTeam = GameManagers.Match.Mode.GetWinningTeam();
                for (int i = banners.Length - 1; i >= 0; i--)
                {
                    banners[i].SetTeamColors(_winningTeam);
                }
                TalviNix.UI.Menu<TalviNix.UI.CutsceneHUD_MenuVersus>.Instance.SetTeamWinner(_winningTeam);
            }
            else
            {
                for (int i = banners.Length - 1; i >= 0; i--)
                {
                    banners[i].SetTeamColors(ffaTeamId);
                }
                TalviNix.UI.Menu<TalviNix.UI.CutsceneHUD_MenuVersus>.Instance.SetTeamWinner(0);
            }
            
            // TOP PLAYERS
            for (int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
            {
                // Late joiners and players outside the winning team are left out. Dictionary.Add
                // throws if the same player is returned twice.
                var roomPlayer = GameManagers.Room.GetPlayer(i);
                if (!roomPlayer.IsLateJoiner && GameManagers.Match.Mode.GetWinningTeam() == roomPlayer.TeamId)
                {
                    _scoreTable.Add(roomPlayer, _matchWithPlayerScore.GetPlayerScore(roomPlayer));
                }
            }

            for (int i = 0; i < podiumPlaces.Length; i++)
            {
                // Stops early when fewer qualifying players than podium places exist. For example,
                // 5 places with 3 winners spawn only 3 avatars.
                if (_scoreTable.Count <= 0)
                {
                    break;
                }
                _SpawnHighestScorePlayer(podiumPlaces[i]);
            }
            
            _presetupComplete = true;
        }

        protected override IEnumerator PlayRoutine()
        {
            yield return base.PlayRoutine();

            TalviNix.UI.SimpleMenu<TalviNix.UI.CutsceneHUD_MenuVersus>.Hide();
        }

        public override void Play()
        {
            base.Play();

            StartCoroutine(CheerRoutine());
        }

        protected IEnumerator CheerRoutine()
        {
            yield return new WaitUntil(() => _presetupComplete);
            yield return new WaitForSeconds(startAnnouncerDelay);
            
            // Only team ids 1 and 2 have an announcer; other ids, and matches without team
            // banners, play no sound.
            if (_matchWithTeamScore.ShowTeamBanners)
            {
                switch (_winningTeam)
                {
                    case 1:
                        {
                            SoundManager.Play(team1WinAnnouncer);
                            break;
                        }
                    case 2:
                        {
                            SoundManager.Play(team2WinAnnouncer);
                            break;
                        }
                }
            }

            // Waits out the rest of startCheerDelay. With both delays at 1, this adds no time.
            yield return new WaitForSeconds(startCheerDelay - startAnnouncerDelay);

            for (int i = 0; i < _cheeringAnimators.Count; i++)
            {
                // Lerp with Random.value in [0,1] gives a delay between the two bounds. For
                // example, 0.5 with the defaults gives 0.1 + 0.4 × 0.5 = 0.3 s.
                yield return new WaitForSeconds(Mathf.Lerp(minCheerDelay, maxCheerDelay, UnityEngine.Random.value));
                _cheeringAnimators[i].SetTrigger("Cheer");

                // IF YOU ARE IN FFA
                if (!_matchWithTeamScore.ShowTeamBanners)
                {
                    // In free-for-all, only the first animator (the top scorer's) cheers.
                    yield break;
                }
            }
        }

        /// <summary>
        /// Finds the top score with a linear scan and removes that player, so repeated calls yield
        /// players in descending score order.
        /// </summary>
        private void _SpawnHighestScorePlayer(Transform spawnTransform)
        {
            IGameRoomPlayer roomPlayerKey = null; 
            int maxScoreKey = 0;

            foreach (KeyValuePair<IGameRoomPlayer, int> pair in _scoreTable)
            {
                if (roomPlayerKey == null)
                {
                    roomPlayerKey = pair.Key;
                    maxScoreKey = pair.Value;
                    continue;
                }

                // The strict comparison keeps the first player seen on ties, in the dictionary's
                // enumeration order.
                if (maxScoreKey < pair.Value)
                {
                    roomPlayerKey = pair.Key;
                    maxScoreKey = pair.Value;
                }
            }

            if (roomPlayerKey == null)
            {
                return;
            }

            // The player is removed before the load check, so an unloaded character still uses up
            // its podium place and the next call moves on.
            _scoreTable.Remove(roomPlayerKey);

            // Reported to the HUD even when no avatar is spawned below.
            TalviNix.UI.Menu<TalviNix.UI.CutsceneHUD_MenuVersus>.Instance.SetPlayerWinner(roomPlayerKey);

            var character = GameManagers.Characters.GetPlayerCharacter(roomPlayerKey);
            if (character == null || !character.IsLoaded)
            {
                return;
            }

            // Only hero-faction winners get a podium avatar; other factions take a place and
            // appear on the HUD only.
            if (roomPlayerKey.Faction == PlayerFaction.HERO) // HERO WINNERS
            {
                var avatarEndgameAnimatorPrefab = character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, character.Customization);
                var legnthHeroPodiumAvatar = Instantiate(avatarEndgameAnimatorPrefab, spawnTransform);
                legnthHeroPodiumAvatar.transform.Defaults();

                var helper = legnthHeroPodiumAvatar.GetComponent<TalviNix.Progression.GeometryCustomizationHelper>();
                if (helper != null)
                {
                    helper.RefreshLook(character.Customization);
                }

                var heroAnimator = legnthHeroPodiumAvatar.GetComponentInChildren<Animator>();
                if (heroAnimator != null)
                {
                    _cheeringAnimators.Add(heroAnimator);
                }
            }
        }
    }
}
