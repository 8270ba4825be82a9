/*
 * Shows the current tournament: name, description, score label, prize icons, date range, a
 * countdown line and the top leaderboard rows. Parameters arrive in OnSetup as a
 * TournamentMenuParams. OnActivate then requests the leaderboard through GameManagers.PlayFab and
 * fills the rules panel at once. The leaderboard callback builds the countdown and clones the
 * hidden entry prefab for each scoring row. If the local player was not among those rows, it asks
 * for one entry around that player. OnDestroy sets _aborted so replies arriving after the menu is
 * gone do nothing.
 */
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.StatsAndAwards;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TalviNix.UI
{

    public class TournamentMenu : SimpleMenu<TournamentMenu>
    {

        /// <summary>
        /// Create reuses one static instance and overwrites rulesData on every call, so an older
        /// reference sees the latest value.
        /// </summary>
        public class TournamentMenuParams : MenuParameters
        {
            private static TournamentMenuParams s_param;
            public TournamentRulesDataToken rulesData;

            public static TournamentMenuParams Create(TournamentRulesDataToken rulesData)
            {
                if (s_param == null)
                {
                    s_param = new TournamentMenuParams();
                }

                s_param.rulesData = rulesData;

                return s_param;
            }
        }

        /// <summary>
        /// Localization keys. The ending or ended text is used as a format whose {0} receives the
        /// text of one unit key. That unit text is itself formatted with the whole count in that
        /// unit.
        /// </summary>
        public const string c_endingFormatTag = "tournamentmenu_ending";

        public const string c_endingDaysTag = "tournamentmenu_days";
        public const string c_endingHoursTag = "tournamentmenu_hours";
        public const string c_endingMinutesTag = "tournamentmenu_minutes";
        public const string c_endingSeconds = "tournamentmenu_seconds";

        /// <summary>
        /// Shown in the loading text when no leaderboard row has a positive stat.
        /// </summary>
        public const string c_leaderboardEmpty = "tournamentmenu_empty";
        public const string c_leaderboardEndedTag = "tournamentmenu_ended";


        [Header("Leaderboard")]
        public Leaderboard_Entry leaderboardEntryPrefab;
        /// <summary>
        /// Number of top rows requested from the leaderboard.
        /// </summary>
        public int entryCount = 8;
        public TMP_Text loadingText;
        public TMP_Text statName;

        [Header("Tournament")]
        public HudExtraIcon firstPrize;
        public HudExtraIcon secondPrize;
        public HudExtraIcon thirdPrize;

        public TMP_Text tournamentTitle;
        public TMP_Text tournamentDescription;
        public TMP_Text timeLeftText;
        public TMP_Text durationDateText;

        /// <summary>
        /// Seconds each prize icon stays up before the cycle advances.
        /// </summary>
        public float itemRefreshTime = 1.0f;

        private List<TournamentPrizeEntry> _prizes;

        private TournamentMenuParams _menuParams;

        /// <summary>
        /// Checked first by both leaderboard callbacks, so a reply arriving after destruction
        /// touches no UI.
        /// </summary>
        private Boolean _aborted = false;

        protected override void Awake()
        {
            base.Awake();

            // The prefab stays inactive as the clone template; the loading text is visible until
            // rows arrive.
            leaderboardEntryPrefab.gameObject.SetActive(false);
            loadingText.gameObject.SetActive(true);

            timeLeftText.text = string.Empty;

        }

        public override void OnSetup(MenuParameters parameters)
        {
            base.OnSetup(parameters);

            // Null when another parameter type is passed, in which case OnActivate sets nothing
            // up.
            _menuParams = parameters as TournamentMenuParams;

        }

        public override void OnActivate()
        {
            base.OnActivate();

            if (_menuParams != null)
            {
                // The reply comes later through _SetupLeaderboard; the rules panel does not wait
                // for it.
                GameManagers.PlayFab.GetCurrentLeaderboardData(entryCount, _menuParams.rulesData.leaderboardId, _SetupLeaderboard);

                _SetupTournamentRules();
            }
        }

        private void _SetupLeaderboard(List<PlayFab.ClientModels.PlayerLeaderboardEntry> list, DateTime? nextReset)
        {
            if (_aborted == true)
            {
                return;
            }

            TimeSpan? timeLeft = null;

            if (nextReset != null)
            {

                string format = string.Empty;

                // Measured against the server's time, not the device clock.
                timeLeft = nextReset.Value.Subtract(GameManagers.PlayFab.ServerTime);
                TimeSpan resetWindow = new TimeSpan(TimeSpan.TicksPerSecond * (_menuParams.rulesData.TournamentResetDuration / 2));

                // Let D be the reset duration in seconds, for example 86400. With more than D/2
                // left, the text shows ended, counting to the last end plus D, if that end was
                // under D seconds ago. Otherwise it shows ending with D/2 taken off, so 259200 s
                // left becomes 216000 s. With D/2 or less left, D is added and the text shows
                // ended, so 10000 s becomes 96400 s.
                if (timeLeft.Value.TotalSeconds > _menuParams.rulesData.TournamentResetDuration * 0.5f)
                {
                    //check for ending
                    if ((int)GameManagers.PlayFab.ServerTime.Subtract(GameManagers.PlayFab.LastTournamentEndTime).TotalSeconds < _menuParams.rulesData.TournamentResetDuration)
                    {
                        timeLeft = GameManagers.PlayFab.LastTournamentEndTime.AddSeconds(_menuParams.rulesData.TournamentResetDuration).Subtract(GameManagers.PlayFab.ServerTime);
                        format = c_leaderboardEndedTag;
                    }
                    else
                    {
                        timeLeft = timeLeft.Value.Subtract(resetWindow);
                        format = c_endingFormatTag;
                    }
                }
                else
                {
                    TimeSpan startWindow = new TimeSpan(TimeSpan.TicksPerSecond * _menuParams.rulesData.TournamentResetDuration);
                    timeLeft = timeLeft.Value.Add(startWindow);
                    format = c_leaderboardEndedTag;
                }

                // Each branch tests one component of the span, not its total, for a value above 1,
                // then prints the truncated total in that unit. 96400 s is 1 d 2 h 46 m, so Days
                // is 1, Hours is 2, and it shows 26 hours. A negative span fails every test and
                // gives empty text.
                if (timeLeft.Value.Days > 1)
                {
                    timeLeftText.text = string.Format(LocalizationManager.Instance.TryGetLocalizedText(format), string.Format(LocalizationManager.Instance.TryGetLocalizedText(c_endingDaysTag), (int)timeLeft.Value.TotalDays));
                }
                else if (timeLeft.Value.Hours > 1)
                {
                    timeLeftText.text = string.Format(LocalizationManager.Instance.TryGetLocalizedText(format), string.Format(LocalizationManager.Instance.TryGetLocalizedText(c_endingHoursTag), (int)timeLeft.Value.TotalHours));
                }
                else if (timeLeft.Value.Minutes > 1)
                {
                    timeLeftText.text = string.Format(LocalizationManager.Instance.TryGetLocalizedText(format), string.Format(LocalizationManager.Instance.TryGetLocalizedText(c_endingMinutesTag), (int)timeLeft.Value.TotalMinutes));
                }
                else if (timeLeft.Value.Seconds > 1)
                {
                    timeLeftText.text = string.Format(LocalizationManager.Instance.TryGetLocalizedText(format), string.Format(LocalizationManager.Instance.TryGetLocalizedText(c_endingSeconds), (int)timeLeft.Value.TotalSeconds));
                }
                else
                {
                    timeLeftText.text = string.Empty;
                }
            }
            else
            {
                timeLeftText.text = string.Empty;
            }

            bool localPlayerInList = false;
            bool hasEntries = false;
            // Only rows with a positive stat get a clone, in list order, so fewer than entryCount
            // rows may appear.
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].StatValue > 0)
                {
                    hasEntries = true;
                    Leaderboard_Entry entry = Instantiate<Leaderboard_Entry>(leaderboardEntryPrefab, leaderboardEntryPrefab.transform.parent);
                    entry.Setup(list[i]);
                    entry.gameObject.SetActive(true);

                    // Remembered so the player's own row is not fetched again below.
                    if (list[i].PlayFabId == GameManagers.PlayFab.GetLocalPlayFabID())
                    {
                        localPlayerInList = true;
                    }
                }
            }

            // With no scoring row, the loading text stays visible and switches to the empty
            // message.
            if (hasEntries == true)
            {
                loadingText.gameObject.SetActive(false);
            }
            else
            {
                loadingText.text = LocalizationManager.Instance.TryGetLocalizedText(c_leaderboardEmpty);
            }

            if (localPlayerInList == false)
            {
                // Appends one row for the local player, taken from the active tournament's
                // leaderboard id, under the top rows.
                GameManagers.PlayFab.GetCurrentLeaderboardAroundPlayerData(1, GameManagers.PlayFab.ActiveTournament.leaderboardId, (r, d) =>
                {
                    if (_aborted == true)
                    {
                        return;
                    }

                    Leaderboard_Entry entry = Instantiate<Leaderboard_Entry>(leaderboardEntryPrefab, leaderboardEntryPrefab.transform.parent);
                    entry.Setup(r[0]);
                    entry.gameObject.SetActive(true);
                }
                );
            }
        }

        /// <summary>
        /// Fills text from the rules token and starts one cycling coroutine per prize level whose
        /// firstPlace is 1, 2 or 3. Other places are ignored. Two levels with the same place both
        /// drive the same icon.
        /// </summary>
        private void _SetupTournamentRules()
        {
            // scoreValueType is cast to the enum that _GetScoreDisplayName switches on.
            statName.text = _GetScoreDisplayName((TournamentRulesDataToken.ScoreDisplayType)_menuParams.rulesData.scoreValueType);

            tournamentTitle.text = _menuParams.rulesData.tournamentName;

            tournamentDescription.text = _menuParams.rulesData.tournamentDescription;

            // prizes

            _prizes = new List<TournamentPrizeEntry>();

            foreach (TournamentRulesDataToken.PrizeLevel data in _menuParams.rulesData.prizeData)
            {
                switch (data.firstPlace)
                {
                    case 1:
                        StartCoroutine(_PriceCycleRoutine(firstPrize, data));
                        break;

                    case 2:
                        StartCoroutine(_PriceCycleRoutine(secondPrize, data));
                        break;

                    case 3:
                        StartCoroutine(_PriceCycleRoutine(thirdPrize, data));
                        break;
                }
            }

            // dates
            DateTime startDate = GameManagers.PlayFab.LastTournamentEndTime;
            // The range runs from the last tournament end to seven days later, shown as day/month,
            // for example 28/2 - 7/3.
            DateTime endDate = GameManagers.PlayFab.LastTournamentEndTime.AddDays(7);
            durationDateText.text = string.Format("{0}/{1} - {2}/{3}", startDate.Day, startDate.Month, endDate.Day, endDate.Month);
        }

        /// <summary>
        /// Merges a level's prizes by icon, summing quantities and keeping first-seen order. Items
        /// with no ItemInfo are skipped, and two entries sharing an icon with 5 and 3 show as x8.
        /// The icons then cycle on prizeIcon.
        /// </summary>
        private IEnumerator _PriceCycleRoutine(HudExtraIcon prizeIcon, TournamentRulesDataToken.PrizeLevel prizeData)
        {
            Dictionary<Sprite, int> _lootTable = new Dictionary<Sprite, int>();
            List<Sprite> _lootIcons = new List<Sprite>();

            foreach (TournamentRulesDataToken.PrizeData data in prizeData.prizes)
            {
                ItemInfo info = GameManagers.Inventory.Database.GetItemInfo(data.itemId);
                if (info != null)
                {
                    if (_lootTable.ContainsKey(info.icon) == false)
                    {
                        _lootIcons.Add(info.icon);
                        _lootTable.Add(info.icon, 0);
                    }

                    _lootTable[info.icon] += data.quantity;
                }
            }


            int prizeIdx = 0;

            // The first icon is shown at once, without waiting.
            prizeIcon.Setup(_lootIcons[prizeIdx], Color.white, prizeIdx, string.Format("x{0}", _lootTable[_lootIcons[prizeIdx]]));

            // A single icon ends the routine here. Otherwise it loops until Unity stops the
            // coroutine on disable or destroy. With three icons, the index runs 1, 2, 0, 1 and so
            // on.
            if (_lootTable.Count > 1) //only cycle more than 1 item
            {
                while (true)
                {
                    // The index moves before the wait, so the next icon appears after
                    // itemRefreshTime.
                    prizeIdx = (prizeIdx + 1) % _lootTable.Count;

                    yield return new WaitForSeconds(itemRefreshTime);

                    prizeIcon.Setup(_lootIcons[prizeIdx], Color.white, prizeIdx, string.Format("x{0}", _lootTable[_lootIcons[prizeIdx]]));
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Marks late leaderboard replies to be ignored.
            _aborted = true;
        }

        /// <summary>
        /// Kills and Kills_RatioPercent share one label, and any type not listed falls back to the
        /// score label.
        /// </summary>
        private string _GetScoreDisplayName(TournamentRulesDataToken.ScoreDisplayType scoreDisplayType)
        {
            switch (scoreDisplayType)
            {
                case TournamentRulesDataToken.ScoreDisplayType.Score:
                    return LocalizationManager.Instance.TryGetLocalizedText("playerscore_awardscore");

                case TournamentRulesDataToken.ScoreDisplayType.Damage:
                    return LocalizationManager.Instance.TryGetLocalizedText("playerscore_damage");

                case TournamentRulesDataToken.ScoreDisplayType.Time:
                    return LocalizationManager.Instance.TryGetLocalizedText("playerscore_time");

                case TournamentRulesDataToken.ScoreDisplayType.Health:
                    return LocalizationManager.Instance.TryGetLocalizedText("menu_customgame_slider_health");

                case TournamentRulesDataToken.ScoreDisplayType.Lives:
                    return LocalizationManager.Instance.TryGetLocalizedText("menu_customgame_slider_lives");

                case TournamentRulesDataToken.ScoreDisplayType.Kills:
                case TournamentRulesDataToken.ScoreDisplayType.Kills_RatioPercent:
                    return LocalizationManager.Instance.TryGetLocalizedText("playerscore_kills");

                case TournamentRulesDataToken.ScoreDisplayType.Deaths:
                    return LocalizationManager.Instance.TryGetLocalizedText("playerscore_deaths");

                case TournamentRulesDataToken.ScoreDisplayType.Gold:
                    return LocalizationManager.Instance.TryGetLocalizedText("item_shards");

                case TournamentRulesDataToken.ScoreDisplayType.KD_Ratio:
                    return LocalizationManager.Instance.TryGetLocalizedText("playerscore_kdratio");

                case TournamentRulesDataToken.ScoreDisplayType.Fire:
                    return LocalizationManager.Instance.TryGetLocalizedText("menu_report_firefound");

            }

            return LocalizationManager.Instance.TryGetLocalizedText("playerscore_awardscore");
        }
    }
}
