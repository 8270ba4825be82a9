/*
 * Runs end-of-match scoring for a local game and answers score queries through IScoreManager. It
 * registers itself as GameManagers.Score on Awake and subscribes to match state changes in Start.
 * INIT clears DataReady and authenticates PlayFab if needed, RESET stops running coroutines, and
 * END restarts _DataGatheringRoutine. That routine waits for AwardsManager's stats, passes them to
 * ScoreCalculator, waits for its thread, keeps the score and MVP tables, writes each entry to
 * persistent data and may send tournament data before setting DataReady. GetTopScorePlayer caches
 * its answer until the next gathering clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    public class ScoreManager_Local : MonoBehaviour, IScoreManager
    {
        /// <summary>
        /// Set by the gathering routine only as its last step, and cleared on INIT. Query results
        /// before this is true may be null or left over from an earlier match.
        /// </summary>
        public bool DataReady { get { return _dataReady; } }

        private Dictionary<IGameRoomPlayer, List<PlayerScoreData>> _playerScoresTable;
        private Dictionary<IGameRoomPlayer, int> _playerScoreBests;
        /// <summary>
        /// Cached result of GetTopScorePlayer, reset to null whenever new tables arrive.
        /// </summary>
        private IGameRoomPlayer _mvp;
        /// <summary>
        /// Highest best-count found while picking _mvp.
        /// </summary>
        private float _maxScorePoints;

        private AwardsManager _awardsManager;
        private ScoreCalculator _scoreCalculator;
        bool _dataReady;

        void Awake()
        {
            GameManagers.Score = this;
            // Taken from the same GameObject. If it is absent, the gathering routine skips scoring
            // but still sets DataReady.
            _scoreCalculator = GetComponent<ScoreCalculator>();
        }

        void OnDestroy()
        {
            GameManagers.Score = null;
        }

        void Start()
        {
            // Looked up again by the gathering routine if it is still null at that point.
            _awardsManager = GetComponent<AwardsManager>();

            GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
        }

        private void _OnMatchStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.INIT:
                    _dataReady = false;
                    if(!GameManagers.PlayFab.Authenticated)
                    {
                        GameManagers.PlayFab.Authenticate();
                    }
                    break;
                case MatchManager.State.RESET:
                    // Cancels an unfinished gathering routine. DataReady is not changed here.
                    StopAllCoroutines();
                    break;
                case MatchManager.State.END:
                    // Stopping first means only one gathering routine runs at a time.
                    StopAllCoroutines();
                    StartCoroutine(_DataGatheringRoutine());
                    break;
                default:
                    break;
            }
        }

        IEnumerator _DataGatheringRoutine()
        {
            if (_awardsManager == null)
                _awardsManager = GetComponent<AwardsManager>();
            if (_awardsManager != null)
            {
                // Checked once per frame until the awards side has filled its StatsCollection.
                yield return new WaitUntil(() => _awardsManager.AwardsDataReady ); // Wait for stats&awards to be ready
                if (_scoreCalculator != null)
                {
                    // Starts the calculator's background thread. The next wait polls its flag each
                    // frame, so the main thread is never blocked.
                    _scoreCalculator.GenerateScoresData(_awardsManager.StatsCollection);

                    yield return new WaitUntil(() => _scoreCalculator.ScoreDataReady);
                    _playerScoreBests = _scoreCalculator.GetMvpData();
                    // Cleared so GetTopScorePlayer recomputes from the new bests table.
                    _mvp = null;
                    _playerScoresTable = _scoreCalculator.GetScoreData();
                    // Update user profile if local
                    foreach (var kvp in _playerScoresTable)
                    {
                        // Passes every entry on. Filtering by human, local player, score key and
                        // faction happens inside UpdatePersistentPlayerData.
                        for (int i= kvp.Value.Count - 1; i >= 0; i--)
                        {
                            _scoreCalculator.UpdatePersistentPlayerData(kvp.Key, kvp.Value[i]);
                        }
                    }
                }
                // Tournament data is not sent in custom modes. The null-conditional call does
                // nothing when the PlayFab manager is null.
                if(!GameManagers.ModeManager.RequestCustomMode)
                {
                    GameManagers.PlayFab?.UpdateTournamentData(_awardsManager.StatsCollection);
                }
            }
            else
            {
                // Without an AwardsManager the routine waits one frame and then reports DataReady,
                // while the tables keep their previous values.
                yield return null;
            }

            _dataReady = true;
        }

        /// <summary>
        /// Returns the number of score data entries for a specific player.
        /// </summary>
        public int GetPlayerScoreDataCount(IGameRoomPlayer player)
        {
            // Returns 0 before any gathering has produced a table. Once one exists, the indexer
            // throws KeyNotFoundException for a player not in it.
            if (_playerScoresTable == null)
            {
                return 0;
            }
            return _playerScoresTable[player].Count;
        }

        /// <summary>
        /// Retrieves a score data for a specific player.
        /// </summary>
        /// <returns>Returns null if invalid parameters are passed in.</returns>
        public PlayerScoreData GetPlayerScoreData(IGameRoomPlayer player, int idx)
        {
            List<PlayerScoreData> playerScoreData;
            // An unknown player, or an idx outside 0..Count-1, returns null.
            if (_playerScoresTable.TryGetValue(player, out playerScoreData))
            {
                if (idx < 0 || idx >= playerScoreData.Count)
                {
                    return null;
                }
                return playerScoreData[idx];
            }
            return null;
        }

        /// <summary>
        /// Calculates the player with highest score in the current match.
        /// </summary>
        public IGameRoomPlayer GetTopScorePlayer()
        {
            // Computed once per set of tables. While the bests table is empty, _mvp stays null and
            // is recomputed on each call.
            if (_mvp == null)
            {
                if (_playerScoreBests == null)
                {
                    return null;
                }
                // Starts at -1 so a player with zero bests can still be chosen. The strict
                // comparison keeps the first highest count in enumeration order, so counts A:2,
                // B:3, C:3 select B.
                _maxScorePoints = -1;
                foreach (var playerScores in _playerScoreBests)
                {
                    if (_maxScorePoints < playerScores.Value)
                    {
                        _maxScorePoints = playerScores.Value;
                        _mvp = playerScores.Key;
                    }
                }
            }
            return _mvp;
        }
    }
}
