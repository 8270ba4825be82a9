using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     Platform achievements. The base class keeps unlocks for the current game session only.
    /// </summary>
    public class PlatformAchievements : MonoBehaviour
    {
        /// <summary>
        /// One achievement; usesStats means the platform counts a stat towards it instead of
        /// unlocking it at once.
        /// </summary>
        [System.Serializable]
        public class Achievement
        {
            public string nameId;
            public bool unlocked;
            public string name;
            public string description;
            public bool usesStats;
        } // Achievement

        [System.Serializable]
        public class AchievementTable
        {
            public List<Achievement> achievements = new List<Achievement>();
        } // AchievementTable

        public AchievementTable[] tables = new AchievementTable[0];

        virtual public bool Initialize()
        {
            return true;
        } // Initialize

        /// <summary>
        /// Unlocks an achievement in full.
        /// </summary>
        public bool Trigger(string achievementNameId)
        {
            return Trigger(achievementNameId, 100);
        } // Trigger

        /// <summary>
        /// Unlocks an achievement. Returns false when it is unknown or already unlocked.
        /// </summary>
        virtual public bool Trigger(string achievementNameId, uint percentage, PlatformUsers.User user = null)
        {
            Achievement achievement = GetAchievement(achievementNameId);
            if (achievement == null || achievement.unlocked)
            {
                return false;
            }

            achievement.unlocked = true;
            Debug.Log("[Achievements] Unlocked " + achievementNameId);
            return true;
        } // Trigger

        virtual public void ResetAchievements()
        {
            for (int i = 0; i < tables.Length; i++)
            {
                for (int c = 0; c < tables[i].achievements.Count; c++)
                {
                    tables[i].achievements[c].unlocked = false;
                }
            }
        } // ResetAchievements

        /// <summary>
        /// Null when no table holds the id.
        /// </summary>
        public Achievement GetAchievement(string achievementNameId)
        {
            for (int i = 0; i < tables.Length; i++)
            {
                for (int c = 0; c < tables[i].achievements.Count; c++)
                {
                    if (tables[i].achievements[c].nameId == achievementNameId)
                    {
                        return tables[i].achievements[c];
                    }
                }
            }

            return null;
        } // GetAchievement
    } // PlatformAchievements
}
