/*
 * Defines two gameplay stat records for damage: one counts attack attempts, hits and damage dealt,
 * and the other counts hits and damage taken. Each merges another stat of its own class into
 * itself by adding the fields, and ignores any other class. Each class keeps one static instance
 * that Create refills and returns. That instance is reused until the stats owner stores it and
 * marks it used, so each created stat should be passed on before Create is called again for the
 * same class.
 */
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
	#region DamageDealingStats
    public class DamageDealtStat : GameplayStat
    {
        public int      attempts;
        public int      hits;
        public float    totalDamage;

        /// <summary>
        /// Returns hits as a fraction of attempts, so 3 hits over 4 attempts gives 0.75; with no
        /// attempts it returns 0 instead of dividing by zero.
        /// </summary>
        public float GetHitAccuracy()
        {
            if (attempts == 0)
            {
                return 0.0f;
            }
            return (float)hits / attempts;
        }

        public override void Combine(GameplayStat other)
        {
            DamageDealtStat otherAsTrigger = other as DamageDealtStat;

            if(otherAsTrigger != null)
            {
                attempts += otherAsTrigger.attempts;
                hits += otherAsTrigger.hits;
                totalDamage += otherAsTrigger.totalDamage;
            }
        }

        public DamageDealtStat(string name) : base(name)
        {
            _name = name;
        }

        public DamageDealtStat(DamageDealtStat damageDealtStat) : base(damageDealtStat)
        {
            _name = damageDealtStat.Name;
            attempts = damageDealtStat.attempts;
            hits = damageDealtStat.hits;
            totalDamage = damageDealtStat.totalDamage;
        }

        /// <summary>
        /// Shared instance handed out by Create. A new one is allocated only when none exists or
        /// the previous one has been stored and marked used; otherwise the unstored one is
        /// overwritten in place.
        /// </summary>
        static DamageDealtStat s_Stats;
		
        public static DamageDealtStat Create(string name, int attempts, int hits, float totalDamage)
        {
            if(s_Stats == null || s_Stats.IsUsed)
            {
				s_Stats = new DamageDealtStat("");
			}
            s_Stats._name = name;
            s_Stats.attempts = attempts;
            s_Stats.hits = hits;
            s_Stats.totalDamage = totalDamage;
            return s_Stats;
		}
    }
    #endregion
	
	#region DamageTakingStats
    public class DamageTakenStat : GameplayStat
    {
        public int      hitsTaken;
        public float    damageTaken;

        public override void Combine(GameplayStat other)
        {
            DamageTakenStat otherAsTrigger = other as DamageTakenStat;
            if(otherAsTrigger != null)
            {
                hitsTaken += otherAsTrigger.hitsTaken;
                damageTaken += otherAsTrigger.damageTaken;
            }
        }

        public DamageTakenStat(string name) : base(name)
        {
            _name = name;
        }

        public DamageTakenStat(DamageTakenStat damageTakenStat) : base(damageTakenStat)
        {
            _name = damageTakenStat.Name;
            hitsTaken = damageTakenStat.hitsTaken;
            damageTaken = damageTakenStat.damageTaken;
        }

        static DamageTakenStat s_Stats;
		
        public static DamageTakenStat Create(string name, int hits, float totalDamage)
        {
            if(s_Stats == null || s_Stats.IsUsed)
            {
				s_Stats = new DamageTakenStat("");
			}
            s_Stats._name = name;
            s_Stats.hitsTaken = hits;
            s_Stats.damageTaken = totalDamage;
            return s_Stats;
		}
		
        public override string ToJson(bool prettyPaint)
        {
            return JsonUtility.ToJson(this, prettyPaint);
        }
    }
    #endregion
}
