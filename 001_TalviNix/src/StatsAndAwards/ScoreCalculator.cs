/*
 * Builds per-player score entries and an MVP tally from a finished match's stats on a background
 * thread. GenerateScoresData joins any earlier run, swaps in empty output dictionaries, stores the
 * stats and starts _CalculateScoreData. That worker first fills _scoreDataOut with one list per
 * player. It then counts in _scoreBestsTable how many score types each player topped.
 * ScoreDataReady turns true only after both passes, and both getters return null until then, so
 * callers poll it before reading. UpdateScoreData and UpdatePersistentPlayerData reach a
 * definition through its position in playerScores, the same position given to GetScoreData as j
 * and matched back through scoreIdx.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

namespace TalviNix.StatsAndAwards
{
    public class ScoreCalculator : MonoBehaviour
    {
        /// <summary>
        /// Ordered score definitions. An entry's position is the index passed to its GetScoreData
        /// and later matched against scoreIdx, so reordering the list changes which definition an
        /// index refers to.
        /// </summary>
        [Header("Scores Table")]
        public List<PlayerScoreBase> playerScores;

        /// <summary>
        /// Per player, the number of score indices where the player's mvpValue equalled the highest
        /// among all players. Every tied player gets the point.
        /// </summary>
        private Dictionary<IGameRoomPlayer, int> _scoreBestsTable;
        /// <summary>
        /// Per player, the entries produced by the definitions that applied to that player, in
        /// playerScores order, with null results left out.
        /// </summary>
        private Dictionary<IGameRoomPlayer, List<PlayerScoreData>> _scoreDataOut;
        private PlayerStatsCollection _statsCollection;
        /// <summary>
        /// Held so the next GenerateScoresData can wait for this run before replacing the shared
        /// dictionaries.
        /// </summary>
        private Thread _scoreThread;

        /// <summary>
        /// Cleared on the calling thread before the worker starts, and set by the worker as its
        /// last step.
        /// </summary>
        public bool ScoreDataReady { get; protected set; }

        /// <summary>
        /// Waits for any calculation still running, then resets the outputs before a new thread
        /// fills them. Readers must wait for ScoreDataReady.
        /// </summary>
        public void GenerateScoresData(PlayerStatsCollection statsCollection)
        {
            // Blocks the caller until the previous calculation ends, so the old worker never
            // writes into dictionaries that are about to be replaced.
            if (_scoreThread != null && _scoreThread.IsAlive)
            {
                _scoreThread.Join();
            }
            // The flag is cleared and fresh dictionaries are assigned before the thread starts, so
            // the getters return null instead of a half-filled table.
            ScoreDataReady = false;
            _scoreDataOut = new Dictionary<IGameRoomPlayer, List<PlayerScoreData>>();
            _scoreBestsTable = new Dictionary<IGameRoomPlayer, int>();
            _statsCollection = statsCollection;

            _scoreThread = new Thread(_CalculateScoreData);
            _scoreThread.Start();
        }

        /// <summary>
        /// Applies one entry to the avatar card's persistent value, and only for a human player who
        /// is local to this room. It skips entries whose definition has an empty scoreKey, or a
        /// faction preference that is not NONE and differs from the player's faction.
        /// </summary>
        public void UpdatePersistentPlayerData(IGameRoomPlayer player, PlayerScoreData scoreData)
        {
            if (!player.IsHuman() || !GameManagers.Room.IsLocal(player))
                return;

            PlayerScoreBase playerScore = playerScores[scoreData.scoreIdx];
            if (!string.IsNullOrEmpty(playerScore.scoreKey))
            {
                if (playerScore.factionPreference != player.Faction && playerScore.factionPreference != PlayerFaction.NONE)
                    return;

                IPlayerCharacter pc = GameManagers.Characters.GetPlayerCharacter(player);
                if (pc == null)
                    return;
                var userInventory = GameManagers.Inventory.GetUserItems();
                var userAvatarHero = GameManagers.Inventory.Database.GetItemInfo(pc.Parameters.itemInfoId);
                var avatarHero = userInventory.GetItem(userAvatarHero) as Inventory.ItemAvatarCard;
                int persistentScoreValue = avatarHero.GetPersistentValue(playerScore.scoreKey);
                // Additive scores accumulate: stored 10 plus an entry of 3 gives 13. Other scores
                // keep the larger value: stored 10 with an entry of 3 stays 10, and an entry of 12
                // replaces it.
                if (playerScore.additive)
                {
                    // The int cast truncates toward zero, so a valueNumber of 3.7 adds 3.
                    persistentScoreValue += (int)scoreData.valueNumber;
                }
                else
                {
                    if (persistentScoreValue < (int)scoreData.valueNumber)
                    {
                        persistentScoreValue = (int)scoreData.valueNumber;
                    }
                }
                avatarHero.SetPersistentValue(playerScore.scoreKey, persistentScoreValue);
            }
        }

        /// <summary>
        /// Scans for the definition at idx. An idx outside 0..Count-1 leaves it null, so the method
        /// returns false and leaves the data untouched.
        /// </summary>
        public bool UpdateScoreData(int idx, ref PlayerScoreData playerScoreData)
        {
            PlayerScoreBase playerScore = null;
            for (int i = 0; i < playerScores.Count; i++)
            {
                if (i == idx)
                {
                    playerScore = playerScores[i];
                }
            }
            if (playerScore != null)
            {
                playerScore.UpdateScoreData(ref playerScoreData);
                return true;
            }
            return false;
        }

        public Dictionary<IGameRoomPlayer, List<PlayerScoreData>> GetScoreData()
        {
            if (!ScoreDataReady)
                return null;

            return _scoreDataOut;
        }

        public Dictionary<IGameRoomPlayer, int> GetMvpData()
        {
            if (!ScoreDataReady)
                return null;

            return _scoreBestsTable;
        }

        /// <summary>
        /// Runs on the worker thread and reads _statsCollection, which was stored before the thread
        /// started.
        /// </summary>
        private void _CalculateScoreData()
        {
            // Initiate All Required structures
            for (int i = 0; i < _statsCollection.playerStats.Count; i++)
            {
                IGameRoomPlayer player = _statsCollection.playerStats[i].Player;

                // Generate tables
                var playerScoreData = new List<PlayerScoreData>();
                for (int j = 0; j < playerScores.Count; j++)
                {
                    PlayerScoreData scoreData = null;
                    // A definition is asked only when its faction preference is NONE or matches
                    // the player. Because skipped and null results are not added, a list position
                    // need not equal scoreIdx.
                    if (playerScores[j].factionPreference == PlayerFaction.NONE || playerScores[j].factionPreference == player.Faction)
                    {
                        scoreData = playerScores[j].GetScoreData(player, ref _statsCollection, j);
                    }

                    if (scoreData != null)
                        playerScoreData.Add(scoreData);
                }
                // Dictionary.Add throws if the same player appears twice in playerStats. Every
                // listed player gets a zero in the bests table, even with no entries.
                _scoreDataOut.Add(player, playerScoreData);
                _scoreBestsTable.Add(player, 0);
            }

            // Count the best results per score
            for (int i = 0; i < playerScores.Count; i++)
            {
                float bestScore = _GetBestScoreForScoreIdx(i);
                foreach (var kvp in _scoreDataOut)
                {
                    var foundData = kvp.Value.Find(sd => sd.scoreIdx == i);
                    // Exact float equality holds because bestScore is copied from one of these
                    // same values. Example: mvpValues 5, 5 and 2 give a best of 5, and the first
                    // two players each gain 1.
                    if (foundData != null && foundData.mvpValue == bestScore)
                    {
                        IGameRoomPlayer player = kvp.Key;
                        _scoreBestsTable[player] += 1;
                    }
                }
            }

            ScoreDataReady = true;
        }

        /// <summary>
        /// Returns the highest mvpValue among players that have an entry for idx. It starts from 0,
        /// so the result is never below 0.
        /// </summary>
        private float _GetBestScoreForScoreIdx(int idx)
        {
            float bestScore = 0;
            foreach (var kvp in _scoreDataOut)
            {
                var foundData = kvp.Value.Find(sd => sd.scoreIdx == idx);
                if (foundData != null && bestScore < foundData.mvpValue)
                {
                    bestScore = foundData.mvpValue;
                }
            }
            return bestScore;
        }
    }
}
