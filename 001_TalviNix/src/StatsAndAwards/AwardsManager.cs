/*
 * Collects per-player match statistics and, when a match ends, turns them into one final award and
 * an averaged award score per player. StartCollector, StopCollector and EndCollector drive one
 * reused StatsCollector. EndCollector's dump callback stores the stats, runs _AwardPlayers and
 * only then sets the ready flag that readers wait on. GetPlayerAwardIdx and GetAwardDataReadable
 * then map a player to display data through a flat award index shared by all generators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    public class AwardsManager : MonoBehaviour
    {
        /// <summary>
        /// True only after the dump callback in EndCollector has finished _AwardPlayers;
        /// StartCollector and EndCollector set it back to false.
        /// </summary>
        public virtual bool AwardsDataReady
        {
            get => _dataReady;
        }
        public StatsCollector Collector { get; protected set; }
        public List<PlayerResultData> PlayerResults { get; protected set; }
        public PlayerStatsCollection StatsCollection { get => _statsCollection; }

        [Header("Available Awards")]
        public List<PlayerAwardBase> playerAwards;

        /// <summary>
        /// Per-player candidate awards; GetBestAvailableAward removes entries from these lists
        /// while final awards are being picked.
        /// </summary>
        private Dictionary<IGameRoomPlayer, List<AwardDataOut>> _playerAwardsTable;
        private bool _dataReady = false;
        private PlayerStatsCollection _statsCollection;

        private List<string> _errorBuffer = new List<string>();

        public void StartCollector()
        {
            // The collector is created once and reused for later matches; either way it is started
            // and earlier results are marked stale.
            if (Collector == null)
            {
                Collector = new StatsCollector();
                Collector.Start();
            }
            else
                Collector.Start();
            _dataReady = false;
        }

        public void StopCollector()
        {
            if (Collector != null)
                Collector.Stop();
        }

        /// <summary>
        /// Readiness is cleared before the dump, so anything waiting on AwardsDataReady keeps
        /// waiting until the callback has stored the new stats and finished awarding.
        /// </summary>
        public void EndCollector()
        {
            if (Collector == null)
                return;
            _dataReady = false;
            Collector.Stop();
            Collector.StatsDump((dump) =>
            {
                _statsCollection = dump;
                _AwardPlayers();
                this._dataReady = true;
            });
        }

        private IEnumerator _LoggingRoutine()
        {
            yield return new WaitUntil(() => _dataReady);
            foreach(string error in _errorBuffer)
            {
                Debug.LogError(error);
            }
        }

        /// <summary>
        /// Returns -1 before any results exist or when the player has no result; otherwise the
        /// final award's generatedIdx, which is also -1 when nothing qualified.
        /// </summary>
        public int GetPlayerAwardIdx(IGameRoomPlayer player)
        {
            if (PlayerResults == null)
                return -1;

            PlayerResultData result = PlayerResults.Find(i => i.player == player);
            return (result != null) ? result.finalAward.generatedIdx : -1;
        }

        /// <summary>
        /// Example with block sizes 2, 3 and 2: index 3 passes the first block (total 2), lands in
        /// the second (total 5 &gt; 3) and asks it for 3 - (5 - 3) = 1. Index 2 hits the equality
        /// check at the start of the second block and asks for 0. Negative or too-large indices
        /// give an empty AwardDataReadable.
        /// </summary>
        public AwardDataReadable GetAwardDataReadable(int awardIdx)
        {
            if (playerAwards != null && awardIdx >= 0)
            {
                int totalCount = 0;

                for(int i = 0; i < playerAwards.Count; i++)
                {
                    if (totalCount == awardIdx)
                        return playerAwards[i].GetAwardDataFromIdx(0);

                    totalCount += playerAwards[i].ContainedAwardsCount;

                    if (totalCount > awardIdx)
                        return playerAwards[i].GetAwardDataFromIdx(awardIdx - (totalCount - playerAwards[i].ContainedAwardsCount));
                }
            }
            return new AwardDataReadable();
        }

        private void _AwardPlayers()
        {
            if (_statsCollection.playerStats == null)
                return;

            _playerAwardsTable = new Dictionary<IGameRoomPlayer, List<AwardDataOut>>();
            PlayerResults = new List<PlayerResultData>();

            // Filters the shared stats collection itself, so later readers of it no longer see
            // these players.
            _statsCollection.playerStats.RemoveAll((p) => p.Player == null || p.Player.Faction == PlayerFaction.NONE || p.Player.SlotId == -1);

            for (int i = 0; i < _statsCollection.playerStats.Count; i++)
            {
                try
                {
                    // A player whose calculation throws gets an empty award list; the error is only
                    // buffered.
                    _playerAwardsTable.Add(_statsCollection.playerStats[i].Player, CalculateAwardsList(_statsCollection.playerStats[i].Player));
                }
                catch (Exception e)
                {
                    _errorBuffer.Add("Error on award calculations: " + e);
                    if (!_playerAwardsTable.ContainsKey(_statsCollection.playerStats[i].Player))
                        _playerAwardsTable.Add(_statsCollection.playerStats[i].Player, new List<AwardDataOut>());
                }
            }

            // Scores come from the full candidate lists, before picking final awards removes
            // entries from _playerAwardsTable.
            for (int i = 0; i < _statsCollection.playerStats.Count; i++)
            {
                PlayerResultData resultData = new PlayerResultData
                {
                    player = _statsCollection.playerStats[i].Player,
                    playerScore = ComputePlayerScore(_playerAwardsTable[_statsCollection.playerStats[i].Player])
                };

                PlayerResults.Add(resultData);
                // Written as the "AwardsScore" counter that PlayerScoreAwardsScore reads back.
                _statsCollection.playerStats[i].AddGameplayStat(SpecialCounterStats.Create("AwardsScore", resultData.playerScore));
            }

            // PlayerResults was filled in playerStats order, so index i is the same player in
            // both. Players are served in that order, and unique awards taken by earlier players
            // are already gone from every list when later players are checked.
            for (int i = 0; i < PlayerResults.Count; i++)
            {
                PlayerResults[i].finalAward = GetBestAvailableAward(_playerAwardsTable[_statsCollection.playerStats[i].Player]);
            }

            string jsonResults = JsonUtility.ToJson(new JsonListWrapper(PlayerResults), false);

            DatabaseManager.Instance.AddAwardsResult(jsonResults);
        }

        /// <summary>
        /// Keeps only the awards where this player holds the top score for that generator across
        /// all players, then takes the highest of those. Ties go to the later entry because of
        /// &gt;=. With no candidates the result has a generatedIdx of -1.
        /// </summary>
        private AwardDataOut GetBestAvailableAward(List<AwardDataOut> awardDatas)
        {
            AwardDataOut outData = new AwardDataOut { generatedIdx = -1 };
            List<AwardDataOut> leftoverList = new List<AwardDataOut>();
            // Below any kept score, since CalculateAwardsList keeps only scores of 0 or more; a
            // score-0 award still replaces the -1 placeholder.
            float curBestScore = -1;

            for (int i = 0; i < awardDatas.Count; i++)
            {
                if (_IsBestGlobalScore(awardDatas[i]))
                {
                    leftoverList.Add(awardDatas[i]);
                    if (awardDatas[i].score >= curBestScore)
                    {
                        outData = awardDatas[i];
                        curBestScore = awardDatas[i].score;
                    }
                }
            }

            // Remove all previous awards from previous award calculations
            foreach(AwardDataOut remainingData in leftoverList)
            {
                // Every unique award this player tops is stripped from all lists, picked or not;
                // non-unique awards stay available to every player.
                if(remainingData.unique)
                    RemovePlayerAward(remainingData);
            }

            return outData;
        }

        /// <summary>
        /// Counts as best unless some list has an award from the same generator with a strictly
        /// higher score, so tied players all stay eligible, and a generator's high and low variants
        /// compete on score.
        /// </summary>
        private bool _IsBestGlobalScore(AwardDataOut award)
        {
            foreach(List<AwardDataOut> awardList in _playerAwardsTable.Values)
            {
                if (awardList.FindIndex((AwardDataOut ado) => ado.awardGeneratorIdx == award.awardGeneratorIdx && ado.score > award.score) >= 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// curIdx advances for every generator, matching faction or not, so each offset is the
        /// generator's start in the numbering GetAwardDataReadable decodes. Negative scores mean no
        /// award and are dropped.
        /// </summary>
        private List<AwardDataOut> CalculateAwardsList(IGameRoomPlayer player)
        {
            List<AwardDataOut> outList = new List<AwardDataOut>();
            int curIdx = 0;

            for (int i = 0; i < playerAwards.Count; i++)
            {
                if (player.Faction == playerAwards[i].PlayerFaction)
                {
                    AwardDataOut output = playerAwards[i].Initialise(ref _statsCollection, player, curIdx);
                    if ( output.score >= 0)
                        outList.Add(output);
                }
                curIdx += playerAwards[i].ContainedAwardsCount;
            }

            return outList;
        }

        /// <summary>
        /// Matching on awardGeneratorIdx removes both polarities of that generator from every
        /// player.
        /// </summary>
        private void RemovePlayerAward(AwardDataOut award)
        {
            foreach (List<AwardDataOut> awardList in _playerAwardsTable.Values)
            {
                awardList.RemoveAll( (AwardDataOut ado) => ado.generatedIdx == award.generatedIdx || ado.awardGeneratorIdx == award.awardGeneratorIdx);
            }
        }

        /// <summary>
        /// Example: personal scores 2 and 4 plus a non-personal 6 give (2 + 4) / 2 = 3. With no
        /// qualifying award the score is 0.
        /// </summary>
        private float ComputePlayerScore(List<AwardDataOut> dataOuts)
        {
            float totalScore = 0;
            int totalCount = 0;
            for (int i = 0; i < dataOuts.Count; i++)
            {
                if (dataOuts[i].personalScore && dataOuts[i].score >= 0)
                {
                    totalScore += dataOuts[i].score;
                    totalCount++;
                }
            }
            return (totalCount == 0) ? 0 : totalScore / totalCount;
        }
    }

    [Serializable]
    public class PlayerResultData
    {
        public IGameRoomPlayer player;
        public AwardDataOut finalAward;
        public float playerScore;
    }
}
