/*
 * Links end-of-match awards to platform achievements. Each achievement asset works out, in Setup,
 * the award title and faction it watches for. At Start the hub calls Setup on every asset and
 * groups the award achievements by title. When the match reaches END outside a custom mode, the
 * hub waits for score data and then for the lobby state. It then requests the local human player's
 * award and hands it to each achievement registered under that award's title. An achievement fires
 * only if the online mode, the top scorer's faction and the title all match.
 */
using TalviNix.StatsAndAwards;
using UnityEngine;

namespace TalviNix
{
    public class AchievementBase : ScriptableObject
    {
        /// <summary>
        /// Id passed to the platform achievement trigger when the condition holds.
        /// </summary>
        public string achievementNameId;
        /// <summary>
        /// Chooses whether the achievement may fire only online, only in local play, or in either;
        /// see CheckTriggerCondition.
        /// </summary>
        public OnlineMode modeType;

        /// <summary>
        /// Called once by the hub before anything reads Title, so subclasses assign their title and
        /// faction here.
        /// </summary>
        public virtual void Setup()
        {
        }
    }

    public class AchievementsHub : MonoBehaviour
    {
        public AchievementBase[] achievements;

        /// <summary>
        /// AwardAchievementsHub calls this first in Start, because the map it builds is keyed on
        /// values that Setup assigns.
        /// </summary>
        protected virtual void _SetupAchievements()
        {
            for (int i = 0; i < achievements.Length; i++)
            {
                achievements[i].Setup();
            }
        }
    }

    public class AwardAchievement : AchievementBase
    {
        public PlayerAwardBase award;

        /// <summary>
        /// Title the incoming award must carry; subclasses set it in Setup, and the hub also uses
        /// it as the lookup key.
        /// </summary>
        protected string _awardTitle;
        public string Title
        {
            get { return _awardTitle; }
            protected set { _awardTitle = value; }
        }
        protected PlayerFaction _faction;

        public override void Setup()
        {
            // Base setup copies only the faction from the configured award and leaves Title as it
            // was.
            _faction = award.PlayerFaction;
        }

        public virtual void CheckTriggerCondition(AwardDataReadable award)
        {
            // A mode value not handled below leaves this false, so the achievement does not fire.
            var modeAllowed = false;
            switch (this.modeType)
            {
                case OnlineMode.ONLINE_ONLY:
                    modeAllowed = GameManagers.ModeManager.IsOnlineMode();
                    break;
                case OnlineMode.LOCAL_ONLY:
                    modeAllowed = !GameManagers.ModeManager.IsOnlineMode();
                    break;
                case OnlineMode.DONT_CARE:
                    modeAllowed = true;
                    break;
            }

            // All three must hold: the mode check passed, the top-scoring player's faction equals
            // this achievement's faction, and CompareTo reports the award title equal to the
            // stored title.
            if (modeAllowed &&
                GameManagers.Score.GetTopScorePlayer().Faction == this._faction &&
                award.title.CompareTo(_awardTitle) == 0)
            {
                GameManagers.Platform.Achievements.Trigger(achievementNameId);
            }
        }
    }

    public class AwardAchievementsHub : AchievementsHub
    {
        /// <summary>
        /// Maps an award title to every achievement watching it, so one award can fire several
        /// achievements.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AwardAchievement>>
            _achievementsMap;

        /// <summary>
        /// Kept so that a repeated END state restarts the wait instead of running two waits side by
        /// side.
        /// </summary>
        private Coroutine _awardsWaitRoutine;

        private void Start()
        {
            // Setup must run before the map is built, since the keys come from Title, which Setup
            // assigns.
            this._SetupAchievements();

            _achievementsMap =
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AwardAchievement>>();

            for (int i = 0; i < achievements.Length; i++)
            {
                var achievement = achievements[i] as AwardAchievement;
                System.Collections.Generic.List<AwardAchievement> list = null;
                // Achievements with the same title share one list; the first of them creates it.
                if (!_achievementsMap.TryGetValue(achievement.Title, out list))
                {
                    list = new System.Collections.Generic.List<AwardAchievement>();
                    _achievementsMap.Add(achievement.Title, list);
                }

                list.Add(achievement);
            }
            
            GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
        }

        private void _OnMatchStateChanged(MatchManager.State state)
        {
            // Matches in a custom mode are skipped entirely.
            if (state == MatchManager.State.END && !GameManagers.ModeManager.RequestCustomMode)
            {
                if (_awardsWaitRoutine != null)
                {
                    StopCoroutine(_awardsWaitRoutine);
                }

                _awardsWaitRoutine = StartCoroutine(_WaitForAwards());
            }
        }

        private System.Collections.IEnumerator _WaitForAwards()
        {
            // The waits run in order: score data first, then the lobby game state, so awards are
            // read only after play has returned to the lobby.
            yield return new WaitUntil(() => { return GameManagers.Score.DataReady; });
            yield return new WaitUntil(() => { return Game.GameState<GameStateLobby>.IsActive; });

            GameManagers.Room.FindLocalPlayer((player) =>
            {
                if (player.IsHuman())
                {
                    // Award data is requested only for a human local player; the result arrives
                    // through the callback.
                    GameManagers.Awards.GetAwardDataReadable(player, _ProcessAwardAchievements);
                }

                return false;
            });
        }

        private void _ProcessAwardAchievements(AwardDataReadable award)
        {
            System.Collections.Generic.List<AwardAchievement> achievementsList = null;
            // An award whose title no achievement watches is ignored.
            if (_achievementsMap.TryGetValue(award.title, out achievementsList))
            {
                for (var i = 0; i < achievementsList.Count; i++)
                {
                    achievementsList[i].CheckTriggerCondition(award);
                }
            }
        }
    }
}
