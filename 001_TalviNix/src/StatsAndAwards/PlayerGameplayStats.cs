/*
 * Holds one player's identity fields and a name-keyed set of gameplay stats for a match.
 * AddGameplayStat either merges a new stat into the one already stored under its name, or stores
 * it and marks it used, which tells the stat classes' Create to stop reusing that instance. ToJson
 * writes the serialized fields with JsonUtility and then splices the stats in as a JSON array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    public class PlayerGameplayStats : ISerializableStat
    {
        [SerializeField]
        private string      _faction;

        [SerializeField]
        private int         _aiLevel;

        [SerializeField]
        private int         _avatarType;

        [SerializeField]
        private string      _playerName;

        [SerializeField]
        private int         _slotId;

        [SerializeField]
        private int         _gadgetId;

        /// <summary>
        /// JsonUtility does not serialize dictionaries, so these stats reach the JSON only through
        /// the splice in ToJson.
        /// </summary>
        private Dictionary<string, GameplayStat> _gameplayStats;

        public IGameRoomPlayer Player
        {
            get;
            protected set;
        }
        
        public int      AiLevel     { get { return _aiLevel; } }

        public int      AvatarType      { get { return _avatarType; } }

        public int      GadgetType  { get { return _gadgetId; } }

        public int      SlotId      { get { return _slotId; } }

        public string   PlayerName  { get { return _playerName; } }

        public PlayerGameplayStats(IGameRoomPlayer player, int aiLevel, int slotId, int avatarType, int gadgetId, string name)
        {
            Player = player;
            _faction = player.Faction.ToString();
            _aiLevel = aiLevel;
            _avatarType = avatarType;
            _playerName = name;
            _gameplayStats = new Dictionary<string, GameplayStat>();
            _slotId = slotId;
            _gadgetId = gadgetId;
        }

        public GameplayStat GetGameplayStat(string name)
        {
            GameplayStat stats;

            if (_gameplayStats.TryGetValue(name, out stats))
            {
                return stats;
            }

            return null;
        }

        public void AddGameplayStat(GameplayStat gameplayStat)
        {
            GameplayStat currentStat = GetGameplayStat(gameplayStat.Name);
            if (currentStat != null)
            {
                currentStat.Combine(gameplayStat);
            }
            else
            {
                gameplayStat.IsUsed = true;
                _gameplayStats.Add(gameplayStat.Name, gameplayStat);
            }
        }

        public virtual string ToJson(bool prettyPaint)
        {
            // The leading comma relies on the object written below already having fields, which
            // the serialized private fields provide. Entries are joined with ", " and none follows
            // the last.
            string statsJson = ",\"Gameplay_Stats\":[";
            int i = 0;
            foreach (KeyValuePair<string, GameplayStat> keyValueStat in _gameplayStats)
            {
                statsJson += keyValueStat.Value.ToJson(prettyPaint) + (i < _gameplayStats.Count - 1 ? ", " : "");
                i++;
            }
            statsJson += "]";
            string json = JsonUtility.ToJson(this, prettyPaint);
            // Inserts before the final closing brace, so {"_faction":"HERO",...} becomes
            // {"_faction":"HERO",...,"Gameplay_Stats":[...]}.
            return json.Insert(json.LastIndexOf('}'), statsJson);
        }
    }
}
