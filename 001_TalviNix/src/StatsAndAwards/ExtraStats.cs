/*
 * Defines the remaining gameplay stat kinds: a trigger counter, a float amount, a list of
 * multikill counts and a per-item usage count. Each Combine folds another stat of the same class
 * into this one, by adding counters, concatenating the multikill list or summing item counts per
 * key, and does nothing for a different class. Each class keeps one static instance that Create
 * refills. Once the stats owner stores that instance and sets IsUsed, the next Create allocates a
 * fresh one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
	#region SpecialActionsStats
    public class SpecialActionStats : GameplayStat
    {
        public int      triggerCount;

        public SpecialActionStats(string name) : base(name)
        {
            _name = name;
        }

        public override void Combine(GameplayStat other)
        {
            SpecialActionStats otherAsTrigger = other as SpecialActionStats;
            if(otherAsTrigger != null)
            {
                triggerCount += otherAsTrigger.triggerCount;
            }
        }

        public SpecialActionStats(SpecialActionStats specialActionStat) : base(specialActionStat)
        {
            _name = specialActionStat.Name;
            triggerCount = specialActionStat.triggerCount;
        }

        static SpecialActionStats s_Stats;
		
        public static SpecialActionStats Create(string name, int triggerCount)
        {
            if(s_Stats == null || s_Stats.IsUsed)
            {
				s_Stats = new SpecialActionStats("");
			}
            s_Stats._name = name;
            s_Stats.triggerCount = triggerCount;
            return s_Stats;
		}
		
        public override string ToJson(bool prettyPaint)
        {
            return JsonUtility.ToJson(this, prettyPaint);
        }
    }
    #endregion
	
	#region CounterStats
    public class SpecialCounterStats : GameplayStat
    {
        public float    amount;

        public SpecialCounterStats(string name) : base(name)
        {
            _name = name;
        }

        public override void Combine(GameplayStat other)
        {
            SpecialCounterStats otherAsTrigger = other as SpecialCounterStats;
            if(otherAsTrigger != null)
            {
                amount += otherAsTrigger.amount;
            }
        }

        public SpecialCounterStats(SpecialCounterStats specialCounterStats) : base(specialCounterStats)
        {
            _name = specialCounterStats.Name;
            amount = specialCounterStats.amount;
        }

        static SpecialCounterStats s_Stats;
		
        public static SpecialCounterStats Create(string name, float ammount)
        {
            if(s_Stats == null || s_Stats.IsUsed)
            {
				s_Stats = new SpecialCounterStats("");
			}
            s_Stats._name = name;
            s_Stats.amount = ammount;
            return s_Stats;
		}
		
        public override string ToJson(bool prettyPaint)
        {
            return JsonUtility.ToJson(this, prettyPaint);
        }
    }
    #endregion

    #region MultikillStats
    public class MultikillStats : GameplayStat
    {
        /// <summary>
        /// Holds one entry per recorded multikill, and the methods below sum and compare these
        /// entries.
        /// </summary>
        public List<int> multikills;

        public MultikillStats(string name) : base(name)
        {
            multikills = new List<int>();
            _name = name;
        }

        /// <summary>
        /// Sums every entry, so [2, 3] gives 5, and an empty list gives 0.
        /// </summary>
        public int GetTotalMultikills()
        {
            int totalMultikills = 0;

            //get the total amount of hits in multikilllist
            for(int i = multikills.Count - 1; i >= 0; i--)
            {
                totalMultikills += multikills[i];
            }

            return totalMultikills;
        }

        /// <summary>
        /// Starts at 0, so an empty list, or one holding only values of 0 or less, returns 0; [2,
        /// 4, 3] returns 4.
        /// </summary>
        public int GetHighestMultikill()
        {
            int highestMultikill = 0;

            for(int i = multikills.Count - 1; i >= 0; i--)
            {
                if(multikills[i] > highestMultikill)
                {
                    highestMultikill = multikills[i];
                }
            }

            return highestMultikill;
        }

        public override void Combine(GameplayStat other)
        {
            //Combine method must consider other GameplayStats of the same name
            MultikillStats otherAsMultikill = other as MultikillStats;
            // Concatenation keeps every entry from both stats, so [2] combined with [3, 2] becomes
            // [2, 3, 2], and the number of entries grows by the other's count.
            if(otherAsMultikill != null)
            {
                // combining multikills accomplished by concatenating the multikill counts
                multikills.AddRange(otherAsMultikill.multikills);
            }
        }

        static MultikillStats s_Stats;
		
        public static MultikillStats Create(string name, int[] kills)
        {
            if(s_Stats == null || s_Stats.IsUsed)
            {
				s_Stats = new MultikillStats("");
			}
            s_Stats._name = name;
            // Copies the array into a new list, so later changes to the caller's array do not
            // reach the stat, and a reused instance drops its old entries.
            s_Stats.multikills = new List<int>(kills);
            return s_Stats;
		}
		
        public override string ToJson(bool prettyPaint)
        {
            return JsonUtility.ToJson(this, prettyPaint);
        }
    }
    #endregion

    #region ItemsUsageStats
    public class ItemsUsageStats : GameplayStat
    {
        /// <summary>
        /// Keyed by the item id passed to Create, with the item count as the value.
        /// </summary>
        public Dictionary<int, int> itemsUsage;

        public ItemsUsageStats(string name) : base(name)
        {
            itemsUsage = new Dictionary<int, int>();
        }

        /// <summary>
        /// Adds the other's counts key by key and inserts keys this stat lacks, so {5: 2} combined
        /// with {5: 1, 7: 4} gives {5: 3, 7: 4}.
        /// </summary>
        public override void Combine(GameplayStat other)
        {
            ItemsUsageStats otherAsMultikill = other as ItemsUsageStats;
            if(otherAsMultikill == null)
            {
                return;
            }

            foreach(var item in otherAsMultikill.itemsUsage)
            {
                if(itemsUsage.ContainsKey(item.Key))
                {
                    itemsUsage[item.Key] += item.Value;
                }
                else
                {
                    itemsUsage.Add(item.Key, item.Value);
                }
            }
        }

        static ItemsUsageStats s_Stats;
		
        public static ItemsUsageStats Create(string name, int itemId, int itemCount)
        {
            if(s_Stats == null || s_Stats.IsUsed)
            {
				s_Stats = new ItemsUsageStats(string.Empty);
			}
            else
            {
				// A reused instance still holds the previous item, so it is emptied first. Without
				// this, the Add below would throw on a repeated id, and old items would carry over
				// into the new stat.
				s_Stats._Clear();
			}
            
            s_Stats._name = name;
            s_Stats.itemsUsage.Add(itemId, itemCount);

            return s_Stats;
		}

        private void _Clear()
        {
            itemsUsage.Clear();
        }
    }
    #endregion
}
