/*
 * Base for configurable score entries: GetScoreData computes one player's numbers from the shared
 * stats collection, and UpdateScoreData fills the display fields of the PlayerScoreData that
 * carries the index, display data and the bar, number and mvp values.
 */
using UnityEngine;
using UnityEngine.Events;
using TalviNix.StatsAndAwards;

namespace TalviNix.StatsAndAwards
{
    public abstract class PlayerScoreBase : ScriptableObject
    {
        [Header("Space")]
        [Header("Persistent Score Data")]
        public string scoreKey;
        public bool additive = false;

        public PlayerFaction factionPreference;

        public abstract PlayerScoreData GetScoreData(IGameRoomPlayer gameRoomPlayer, ref PlayerStatsCollection statsCollection, int idx);
        public abstract void UpdateScoreData(ref PlayerScoreData scoreData);
    }

    public class PlayerScoreData
    {
        public int scoreIdx;
        public string localizedName;
        public Color color;
        public ScoreType scoreType;
        public float valueNumber, valueBar, mvpValue;
    }
}
