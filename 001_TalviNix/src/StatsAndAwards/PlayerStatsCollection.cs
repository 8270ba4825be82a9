using TalviNix;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    public struct PlayerStatsCollection : ISerializableStat
    {
        public float duration;
        public MatchMode.MatchResult result;
        public int winningTeamId;
        public string map;
        public string deviceId;
        public string buildId;
        public string matchTime;
        public bool isOnline;
        public List<PlayerGameplayStats> playerStats;

        /// <summary>
        /// Serializes the struct with JsonUtility, then splices a hand-built "Players" array before
        /// the final closing characters. The player list is serialized separately through each
        /// entry's ToJson.
        /// </summary>
        public string ToJson(bool prettyPaint)
        {
            string returnString = ",\"Players\":[ \n";

            for (int i = 0; i < playerStats.Count; i++)
            {
                returnString += playerStats[i].ToJson(prettyPaint) + (i < playerStats.Count - 1 ? "," : "");
            }

            returnString += "]";

            string returnValue = JsonUtility.ToJson(this, prettyPaint);

            // Length - 2 assumes the JSON ends with a newline and brace in pretty mode. Without
            // pretty mode, this inserts before the final closing brace.
            return returnValue.Insert(returnValue.Length - (prettyPaint ? 2 : 1), returnString);
        }
    }
}
