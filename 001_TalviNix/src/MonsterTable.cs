using UnityEngine;
using System.Collections.Generic;
using System;

namespace TalviNix
{
    /// <summary>
    /// Scriptable object that contains all the monsters categorized in the game
    /// </summary>
    [CreateAssetMenu(fileName = "MonsterTable", menuName = "TalviNix/Config/Monsters/Table")]
    public class MonsterTable : ScriptableObject
    {
        /// <summary>
        /// One group of monsters sharing a MonsterCategory, as set up by designers in the table
        /// asset.
        /// </summary>
        [Serializable]
        public class Category
        {
            public MonsterCategory category;
            public MonsterConfiguration[] monsters;

            public MonsterConfiguration GetRandomMonster()
            {
                if (monsters == null || monsters.Length == 0)
                {
                    return null;
                }
                // Random.Range with int bounds excludes the max, so any index from 0 to Length-1
                // can be picked.
                return monsters[UnityEngine.Random.Range(0, monsters.Length)];
            }

            /// <summary>
            /// Returns a list of random monsters of this category
            /// </summary>
            public List<MonsterConfiguration> GetRandomMonsters(int count, int tier)
            {
                // A fresh list each call, so callers can change it without touching the table.
                List<MonsterConfiguration> list = new List<MonsterConfiguration>();
                if (monsters == null || monsters.Length == 0)
                {
                    return list;
                }
                for (int m = 0; m < monsters.Length; ++m)
                {
                    // Keeps only monsters that resolve data for this tier, which may come from a
                    // lower tier entry.
                    if (monsters[m].GetData(tier) != null)
                    {
                        list.Add(monsters[m]);
                    }
                }

                // When fewer monsters qualify than asked for, all of them are returned, so the
                // result can be shorter than count.
                if (count >= list.Count)
                {
                    return list;
                }

                // Drops random entries until count remain; e.g. 5 eligible and count 2 removes 3,
                // keeping the original order of the rest.
                int size = list.Count - count;
                for (int i = 0; i < size; ++i)
                {
                    list.RemoveAt(UnityEngine.Random.Range(0, list.Count));
                }
                return list;
            }
        }

        public Category[] categories;

        [ColorUsage(true, true, 0, 8, 0.125f, 3)]
        public Color[] tierColors;

        /// <summary>
        /// Number of tiers defined for this Monster Table
        /// </summary>
        public int maxTiers = 3;

        /// <summary>
        /// Returns the category of the monsters
        /// </summary>
        public Category GetCategory(MonsterCategory category)
        {
            // Returns null both when no categories exist and when none matches; Array.Find gives
            // the first match on duplicates.
            if (categories == null || categories.Length == 0)
            {
                return null;
            }
            return Array.Find(categories, element => element.category == category);
        }     

        /// <summary>
        /// Utility method to return the tier color safely
        /// </summary>
        public Color GetColor(int tier)
        {
            // Out of range tiers, negative or past the last color, fall back to black.
            if(tier >= 0 && tier < tierColors.Length)
            {
                return tierColors[tier];
            }
            return Color.black;
        }
    }
}
