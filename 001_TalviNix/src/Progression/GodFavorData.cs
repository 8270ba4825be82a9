using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Inventory;
using TalviNix.Utils;

namespace TalviNix.Progression
{
    /// <summary> Configuration for a given god and their favor threshholds </summary>
    [Serializable]
    public class GodFavorData : ILevelingConfig
    {
        [Header("Identity")]
        public String formalNameTag;

        public ItemProvider itemProvider;

        /// <summary>
        /// HDR color picker with limited exposure range for the god's tint.
        /// </summary>
        [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
        public Color color;

        /// <summary>
        /// Ascending favor thresholds; entry i is the favor needed for level i + 1.
        /// </summary>
        [Header("Favor Levels")]
        public List<Int32> levels;

        public ItemDispatchTable entryItems;

        /// <summary>
        /// Level 0 costs 0 favor, levels past the last return Int32.MaxValue so they are
        /// unreachable; e.g. levels [10,30,60] give level 2 → 30.
        /// </summary>
        public Int32 GetFavorThreshold(Int32 level)
        {
            if (level == 0)
            {
                return 0;
            }
            else if (level == levels.Count)
            {
                return levels[levels.Count - 1];
            }
            else if (level > levels.Count)
            {
                return Int32.MaxValue;
            }
            else
            {
                return levels[level - 1];
            }
        }

        /// <summary> Gets the minimum favor required for the last level </summary>
        /// <returns>The max favor.</returns>
        public Int32 GetMaxFavor()
        {
            // Requires at least one level; an empty list throws.
            return levels[levels.Count - 1];
        }

        /// <summary> If your level is that of the max level defined on the config file </summary>
        public Boolean IsMaxLevel(Int32 level)
        {
            if (level == levels.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary> If your favor is that of the max favor </summary>
        public Boolean MaxLevelReached(GodProgress progress)
        {
            // Compares saved favor against the last threshold, so favor above it still counts as
            // max.
            return progress.favor >= levels[levels.Count - 1];
        }

        /// <summary> Gets the max level of that god </summary>
        public Int32 GetMaxLevel()
        {
            return levels.Count;
        }

        public Int32 GetLevelsCount()
        {
            return levels.Count;
        }

        /// <summary>Finds the current index level.</summary>
        /// <returns>The current level.</returns>
        public Int32 FindCurrentLevel(Int32 favor)
        {
            for (Int32 levelIdx = 0; levelIdx < levels.Count; levelIdx++)
            {
                if (levels[levelIdx] > favor)
                {
                    return levelIdx;
                }
            }
            return levels.Count;//returns max, no level beyond levelCount
        }
    }
}
