/*
 * Runs the welcome screen. It first optionally authenticates and runs player and news checks
 * against the PlayFab manager, then fills the loot, tournament and announcement panels from its
 * state. OnSetup records which checks are pending. OnActivate either runs the network routine,
 * which ends in _Setup or in a failure message and Close, or goes straight to _Setup. OnDeactivate
 * sets _aborted, and every asynchronous callback checks it. Both network waits use frame-counted
 * timeouts, and a callback that never arrives turns into a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PlayFab.ClientModels;
using TalviNix.StatsAndAwards;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TalviNix.UI.WelcomeMenu.WelcomeMenuParam;

namespace TalviNix.UI
{
    public class WelcomeMenu : SimpleMenu<WelcomeMenu>
    {
        /// <summary>
        /// Localization key shown as the rank when the player has no score in the active
        /// tournament.
        /// </summary>
        public const string c_noneLocTag = "playerscore_none";

        [Header("Panels")]
        public GameObject buttonsPanel;
        public GameObject loadingPanel;
        public GameObject networkFailPanel;

        [Header("Selectables")]
        public Selectable lootButton;
        public Selectable tournamentButton;
        public Selectable announcementButton;

        [Header("Loot Specifics")]
        public GameObject unclaimedLootPanel;
        public GameObject emptyLootPanel;

        [Header("Tournament Specifics")]
        public TMP_Text tournamentTitle;
        public TMP_Text tournamentDesc;
        public TMP_Text rankText;
        public GameObject loadingTextObj;
        public GameObject yourRankObject;
        
        [Header("Announcement Specifics")]
        public TMP_Text announcementDesc;

        /// <summary>
        /// Seconds each network wait may take before it counts as failed.
        /// </summary>
        public float operationTimeout = 5f;
        /// <summary>
        /// Seconds the failure panel stays up before the menu closes. It is also the pause after a
        /// successful loot claim.
        /// </summary>
        public float operationFailMessageTime = 2f;

        /// <summary>
        /// Set from the parameters and cleared by the matching success callback. While either is
        /// true, activation goes through the network routine.
        /// </summary>
        bool _playerCheckPending;
        bool _newsCheckPending;
        /// <summary>
        /// Set on deactivate, so late callbacks are dropped and later activations skip the network
        /// checks; those activations clear it again before setting up the buttons.
        /// </summary>
        bool _aborted;
        public override void OnSetup(MenuParameters parameters)
        {
            base.OnSetup(parameters);
            // Only a WelcomeMenuParam changes the flags. A null or different parameter type keeps
            // the flags from an earlier setup.
            if (parameters != null)
            {
                if (parameters is WelcomeMenuParam param)
                {
                    _playerCheckPending = param.playerCheck;
                    _newsCheckPending = param.newsCheck;
                }
            }
        }

        public override void OnActivate()
        {
            if (!_aborted && (_playerCheckPending || _newsCheckPending))
            {
                StartCoroutine(_ActivationRoutine());
            }
            else
            {
                _aborted = false;
                _Setup();
            }
        }

        private void _Setup()
        {
            // Opening the filled screen counts as seeing the welcome screen and reading the news.
            GameManagers.PlayFab.WelcomeScreenFirstOpened = true;
            GameManagers.PlayFab.NewNews = false;

            loadingPanel.gameObject.SetActive(false);
            networkFailPanel.gameObject.SetActive(false);
            buttonsPanel.gameObject.SetActive(true);

            bool pendingLoot = GameManagers.PlayFab.PendingLoot;

            unclaimedLootPanel.SetActive(pendingLoot);
            emptyLootPanel.SetActive(!pendingLoot);
            lootButton.interactable = pendingLoot;
            // Clears the selected look from a button that can no longer be used.
            if (!lootButton.interactable)
            {
                lootButton.OnDeselect(null);
            }

            if (GameManagers.PlayFab.ActiveTournament != null)
            {
                tournamentTitle.text = GameManagers.PlayFab.ActiveTournament.tournamentName;

                // The window runs from LastTournamentEndTime to seven days later, shown as
                // day/month without a year. For example, an end time on 3 March gives "3/3 -
                // 10/3".
                DateTime startTime = GameManagers.PlayFab.LastTournamentEndTime;
                DateTime endTime = GameManagers.PlayFab.LastTournamentEndTime.AddDays(7);

                string dateString =
                    $"{startTime.Day}/{startTime.Month} - {endTime.Day}/{endTime.Month}";

                tournamentDesc.text = $"{dateString}\n\n{GameManagers.PlayFab.ActiveTournament.tournamentDescription}";

                // When _Setup runs at the end of the routine after a deactivation, _aborted is
                // still true, so no rank request is sent.
                if (!_aborted)
                {
                    loadingTextObj.gameObject.SetActive(true);
                    yourRankObject.gameObject.SetActive(false);
                    // Asks for one entry around the player. The reply may arrive after the menu is
                    // closed, so the callback checks _aborted before touching the UI.
                    GameManagers.PlayFab.GetCurrentLeaderboardAroundPlayerData(1,
                        GameManagers.PlayFab.ActiveTournament.leaderboardId,
                        (List<PlayerLeaderboardEntry> entries, DateTime? nextResetDate) =>
                        {
                            if (_aborted)
                            {
                                return;
                            }

                            loadingTextObj.gameObject.SetActive(false);
                            yourRankObject.gameObject.SetActive(true);

                            // No entry or a zero score counts as unranked. Otherwise the
                            // zero-based Position is shown plus one.
                            if (entries.Count == 0 || entries[0].StatValue == 0)
                            {
                                rankText.text = LocalizationManager.Instance.TryGetLocalizedText(c_noneLocTag);
                            }
                            else
                            {
                                rankText.text = (entries[0].Position + 1).ToString();
                            }
                        });
                }

                tournamentButton.interactable = true;
            }
            else
            {
                tournamentTitle.text =
                    LocalizationManager.Instance.TryGetLocalizedText("menu_customgame_empty");
                    tournamentDesc.text = string.Empty;
                tournamentButton.interactable = false;
                tournamentButton.OnDeselect(null);

                loadingTextObj.gameObject.SetActive(false);
            }

            if (GameManagers.PlayFab.Announcements.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                foreach (var announcement in GameManagers.PlayFab.Announcements)
                {
                    builder.AppendLine(announcement.Title);
                    builder.AppendLine(string.Empty);
                }
                announcementDesc.text = builder.ToString();
                announcementButton.interactable = true;
            }
            else
            {
                announcementButton.interactable = false;
            }

            // Base activation happens only here, so on the routine path the menu is activated only
            // after every check has succeeded. On failure it is closed without being activated.
            base.OnActivate();
        }

        public override void OnDeactivate()
        {
            // Set before anything else, so any callback that arrives from now on returns at once.
            _aborted = true;
            buttonsPanel.gameObject.SetActive(false);
            base.OnDeactivate();
        }

        public override void OnBackPressed()
        {
            if (_active)
            {
                base.OnBackPressed();
            }
        }

        public void OnLootEnter()
        {
            StartCoroutine(_LootPendingRoutine());
        }

        public void OnLeaderboardEnter()
        {
            SimpleMenu<TournamentMenu>.Show(TournamentMenu.TournamentMenuParams.Create(GameManagers.PlayFab.ActiveTournament));
        }
        
        public void OnAnnouncementEnter()
        {
            // The news menu needs no parameters and reads the announcements itself.
            SimpleMenu<NewsMenu>.Show(null);
        }
    

    private IEnumerator _ActivationRoutine()
        {
            loadingPanel.gameObject.SetActive(true);
            networkFailPanel.gameObject.SetActive(false);
            buttonsPanel.gameObject.SetActive(false);

            bool fail = false;

            // Waits for authentication for at most operationTimeout seconds, counted down by frame
            // time. With 5 s at 60 fps, that is about 300 frames.
            if (!GameManagers.PlayFab.Authenticated)
            {
                GameManagers.PlayFab.Authenticate();
                float authT = operationTimeout;
                while (!fail && !GameManagers.PlayFab.Authenticated)
                {
                    authT -= Time.deltaTime;
                    if (authT <= 0)
                    {
                        fail = true;
                    }
                    yield return null;
                }
            }


            // If authentication timed out, the checks are skipped and the failure path follows.
            if (GameManagers.PlayFab.Authenticated)
            {
                if (_playerCheckPending)
                {
                    GameManagers.PlayFab.CheckPlayerStatus((bool success) =>
                    {
                        // After a deactivation the flag stays set, so the wait below can only end
                        // by timeout and then takes the failure path.
                        if (_aborted)
                        {
                            return;
                        }

                        // Success clears the pending flag. Failure sets fail so the wait ends at
                        // once, and the flag stays set for the next activation.
                        _playerCheckPending = !success;

                        if (!success)
                        {
                            fail = true;
                        }
                    });
                }

                if (_newsCheckPending)
                {
                    GameManagers.PlayFab.CheckNews((bool success) =>
                    {
                        if (_aborted)
                        {
                            return;
                        }

                        _newsCheckPending = !success;

                        if (!success)
                        {
                            fail = true;
                        }
                    });
                }

                // One new timeout covers both checks together, since they run at the same time.
                float authT = operationTimeout;
                while (!fail && (_playerCheckPending || _newsCheckPending))
                {
                    authT -= Time.deltaTime;
                    if (authT <= 0)
                    {
                        fail = true;
                    }

                    yield return null;
                }
            }

            if (fail)
            {
                loadingPanel.gameObject.SetActive(false);
                networkFailPanel.gameObject.SetActive(true);

                // Real time, so the message lasts the same even when Time.timeScale is changed or
                // zero.
                yield return new WaitForSecondsRealtime(operationFailMessageTime);

                WelcomeMenu.Close();
            }
            else
            {
                _Setup();
            }
        }

        /// <summary>
        /// Claims pending loot while the loading panel is shown. On success it keeps the loading
        /// panel up for operationFailMessageTime and then rebuilds the screen, which reads
        /// PendingLoot again. On failure or timeout it shows the failure panel and closes the menu.
        /// </summary>
        private IEnumerator _LootPendingRoutine()
        {
            lootButton.OnDeselect(null);

            loadingPanel.gameObject.SetActive(true);
            networkFailPanel.gameObject.SetActive(false);
            buttonsPanel.gameObject.SetActive(false);

            bool fail = false;
            bool lootPending = true;

            GameManagers.PlayFab.ConfirmLootReceived((bool success) =>
            {
                // A dropped reply leaves lootPending true, so the loop ends only by timeout and
                // then takes the failure path.
                if (_aborted)
                {
                    return;
                }

                lootPending = !success;

                if (!success)
                {
                    fail = true;
                }
            });

            float authT = operationTimeout;
            while (!fail && lootPending)
            {
                authT -= Time.deltaTime;
                if (authT <= 0)
                {
                    fail = true;
                }

                yield return null;
            }


            if (!fail)
            {
                yield return new WaitForSecondsRealtime(operationFailMessageTime);
                _Setup();
            }

            // fail cannot change after the wait loop, so after a success this block is skipped.
            if (fail)
            {
                loadingPanel.gameObject.SetActive(false);
                networkFailPanel.gameObject.SetActive(true);

                yield return new WaitForSecondsRealtime(operationFailMessageTime);
                
                WelcomeMenu.Close();
            }
        }
        /// <summary>
        /// Create reuses one static instance. Each call overwrites the fields of the object
        /// returned before, so a caller still holding an earlier result sees the new values.
        /// </summary>
        public class WelcomeMenuParam : MenuParameters
        {
            public bool newsCheck;
            public bool playerCheck;

            static WelcomeMenuParam s_param;
            public static WelcomeMenuParam Create(bool playerCheck, bool newsCheck)
            {
                if (s_param == null)
                {
                    s_param = new WelcomeMenuParam();
                }
                
                s_param.playerCheck = playerCheck;
                s_param.newsCheck = newsCheck;
                return s_param;
            }

        }
    }
}
