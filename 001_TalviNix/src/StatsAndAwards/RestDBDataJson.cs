/*
 * Flattens a finished match into one serializable record for JsonUtility: match metadata, a single
 * boss summary and one summary per hero player. The constructor copies the metadata from the stats
 * collection. It then walks each player's stats, looking each one up by a fixed name and copying
 * the fields of the matching stat class into BossPlayerStats or into a new VikingPlayerStats. A
 * stat that was never recorded leaves its fields at 0 or false. Players of any faction other than
 * boss or hero are skipped. Only the constructor fills the record, and ToJson then writes it in
 * compact form.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [System.Serializable]
    public class RestDBDataJson
    {
        /// <summary>
        /// Stamped into each record's version field by the constructor.
        /// </summary>
        private const int c_dataVersion = 3;

        public int                                  version;
        public float                                duration;
        public MatchMode.MatchResult                result;
        public string                               map;
        public string                               deviceId;
        public string                               buildId;
        public string                               matchTime;
        public bool                                 isOnline;
        public string                               modeName;

        /// <summary>
        /// Holds at most one boss summary for the whole record.
        /// </summary>
        public BossPlayerStats                      bossStats;
        /// <summary>
        /// Gains one entry per hero player, in the order of the stats collection.
        /// </summary>
        public List<VikingPlayerStats>              vikingStats;

        public RestDBDataJson(PlayerStatsCollection playerStats)
        {
            version = c_dataVersion;
            vikingStats = new List<VikingPlayerStats>();
            // Created up front, so bossStats is never null in the output even when no boss took
            // part; its fields then stay at their defaults.
            bossStats = new BossPlayerStats();

            duration = playerStats.duration;
            result = playerStats.result;
            map = playerStats.map;
            deviceId = playerStats.deviceId;
            buildId = playerStats.buildId;
            matchTime = playerStats.matchTime;
            isOnline = playerStats.isOnline;

            // modeName stays null when no mode manager exists. Otherwise it joins the selected
            // mode name and a custom marker with a space, giving for example "Arena Custom", or
            // "Arena " with a trailing space when no custom mode was requested.
            if ( GameManagers.ModeManager != null)
            {
                modeName = string.Format("{0} {1}", GameManagers.ModeManager.GetSelectedModeName(), GameManagers.ModeManager.RequestCustomMode ? "Custom" : string.Empty );
            }

            // Each lookup below reads its stat through an as cast, so every name must be recorded
            // with the class its block reads, for instance KillCount as SpecialActionStats and
            // RageAttack as DamageDealtStat.
            foreach (PlayerGameplayStats pstats in playerStats.playerStats)
            {
                // Boss players write into the shared bossStats. With more than one boss, a later
                // boss overwrites each field it finds a stat for and leaves the others from the
                // earlier one.
                if (pstats.Player.Faction == PlayerFaction.BOSS)
                {
                    bossStats.aiLevel = pstats.AiLevel;
                    bossStats.avatarType = pstats.AvatarType;
                    bossStats.playerName = pstats.PlayerName;
                    bossStats.slotId = pstats.SlotId;
                    // isHuman comes from the player object, while the other identity fields come
                    // from the stats record.
                    bossStats.isHuman = pstats.Player.IsHuman();

                    GameplayStat stat;

                    stat = pstats.GetGameplayStat("KillCount");
                    if (stat != null)
                    {
                        bossStats.kills = (stat as SpecialActionStats).triggerCount;
                    }
                    
                    // Upgrade is recorded by presence alone: any stat stored under this name sets
                    // the flag, whatever its values.
                    stat = pstats.GetGameplayStat("Upgrade");
                    if (stat != null)
                    {
                        bossStats.upgrade = true;
                    }
                    
                    // Rage kills come from their own stat name and are read separately from the
                    // KillCount lookup.
                    stat = pstats.GetGameplayStat("RageKillCount");
                    if (stat != null)
                    {
                        bossStats.rageKills = (stat as SpecialActionStats).triggerCount;
                    }

                    // Stores how many multikill entries exist, which is the list's length, not the
                    // sum of its values; [2, 3] gives 2.
                    stat = pstats.GetGameplayStat("Multikill");
                    if (stat != null)
                    {
                        bossStats.multikills = (stat as MultikillStats).multikills.Count;
                    }

                    // RageActivation and RageFail are read as separate trigger counts into
                    // timesRaged and rageFails.
                    stat = pstats.GetGameplayStat("RageActivation");
                    if (stat != null)
                    {
                        bossStats.timesRaged = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RageFail");
                    if (stat != null)
                    {
                        bossStats.rageFails = (stat as SpecialActionStats).triggerCount;
                    }

                    // Rage gained is a float amount, kept in separate fields for the melee and
                    // ranged stat names.
                    stat = pstats.GetGameplayStat("RageGainedMelee");
                    if (stat != null)
                    {
                        bossStats.rageGainedMelee = (stat as SpecialCounterStats).amount;
                    }
                    
                    stat = pstats.GetGameplayStat("RageGainedRanged");
                    if (stat != null)
                    {
                        bossStats.rageGainedRanged = (stat as SpecialCounterStats).amount;
                    }

                    // Each attack kind copies attempts, damage and hits from one DamageDealtStat;
                    // the boss keeps rage, ranged and melee attacks apart, unlike heroes.
                    stat = pstats.GetGameplayStat("RageAttack");
                    if (stat != null)
                    {
                        bossStats.rageAttackAttempts = (stat as DamageDealtStat).attempts;
                        bossStats.rageAttackDamage = (stat as DamageDealtStat).totalDamage;
                        bossStats.rageAttackHit = (stat as DamageDealtStat).hits;
                    }
                    
                    stat = pstats.GetGameplayStat("RangedAttack");
                    if (stat != null)
                    {
                        bossStats.rangedAttackAttempts = (stat as DamageDealtStat).attempts;
                        bossStats.rangedAttackDamage = (stat as DamageDealtStat).totalDamage;
                        bossStats.rangedAttackHits = (stat as DamageDealtStat).hits;
                    }
                    
                    // Melee and rage use the singular field names meleeAttackHit and
                    // rageAttackHit, while ranged uses rangedAttackHits, and the JSON keys follow
                    // these names.
                    stat = pstats.GetGameplayStat("MeleeAttack");
                    if (stat != null)
                    {
                        bossStats.meleeAttackAttempts = (stat as DamageDealtStat).attempts;
                        bossStats.meleeAttackDamage = (stat as DamageDealtStat).totalDamage;
                        bossStats.meleeAttackHit = (stat as DamageDealtStat).hits;
                    }

                    // Damage taken is split by stat name into the vikings, hazard and minion
                    // fields, each copying both the damage amount and the hit count.
                    stat = pstats.GetGameplayStat("DirectDamageTaken");
                    if (stat != null)
                    {
                        bossStats.damageTakenVikings = (stat as DamageTakenStat).damageTaken;
                        bossStats.hitsTakenVikings = (stat as DamageTakenStat).hitsTaken;
                    }

                    // Hazard damage uses the same field names in the boss and hero summaries, so
                    // both share the damageTakenHazard and hitsTakenHazard keys.
                    stat = pstats.GetGameplayStat("HazardsDamageTaken");
                    if (stat != null)
                    {
                        bossStats.damageTakenHazard = (stat as DamageTakenStat).damageTaken;
                        bossStats.hitsTakenHazard = (stat as DamageTakenStat).hitsTaken;
                    }

                    // Minion hits go to hitTakenMinions, singular, which is the key that appears
                    // in the JSON.
                    stat = pstats.GetGameplayStat("MinionDamageTaken");
                    if (stat != null)
                    {
                        bossStats.damageTakenMinions = (stat as DamageTakenStat).damageTaken;
                        bossStats.hitTakenMinions = (stat as DamageTakenStat).hitsTaken;
                    }
                    
                    // The HealDelivered amount is stored in the field named healRecived.
                    stat = pstats.GetGameplayStat("HealDelivered");
                    if (stat != null)
                    {
                        bossStats.healRecived = (stat as SpecialCounterStats).amount;
                    }
                    
                    // AbilityActivation feeds hazardActivations for the boss, while for heroes the
                    // same name feeds abilityActivations.
                    stat = pstats.GetGameplayStat("AbilityActivation");
                    if (stat != null)
                    {
                        bossStats.hazardActivations = (stat as SpecialActionStats).triggerCount;
                    }
                    
                    stat = pstats.GetGameplayStat("ModifierDispel");
                    if (stat != null)
                    {
                        bossStats.modifiersDispeled = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("ModifierDispel");
                    if (stat != null)
                    {
                        bossStats.modifiersDispeled = (stat as SpecialActionStats).triggerCount;
                    }
                    
                    stat = pstats.GetGameplayStat("AbilityShutdown");
                    if (stat != null)
                    {
                        bossStats.abilitiesStopped = (stat as SpecialActionStats).triggerCount;
                    }
                    
                    stat = pstats.GetGameplayStat("RageShutdown");
                    if (stat != null)
                    {
                        bossStats.ragesStopped = (stat as SpecialActionStats).triggerCount;
                    }
                }
                else if (pstats.Player.Faction == PlayerFaction.HERO)
                {
                    // This local shadows the list field of the same name, which is why the add at
                    // the end goes through this.
                    VikingPlayerStats vikingStats = new VikingPlayerStats();
                    vikingStats.slotId = pstats.SlotId;
                    vikingStats.aiLevel = pstats.AiLevel;
                    vikingStats.avatarType = pstats.AvatarType;
                    vikingStats.playerName = pstats.PlayerName;
                    vikingStats.isHuman = pstats.Player.IsHuman();

                    GameplayStat stat;

                    // killer only records that a KillCount stat exists, not how many kills it
                    // holds.
                    stat = pstats.GetGameplayStat("KillCount");
                    if (stat != null)
                    {
                        vikingStats.killer = true;
                    }

                    // Evade and PerfectEvade are separate stats, and perfect evades are not added
                    // into dodgesAttempted here.
                    stat = pstats.GetGameplayStat("Evade");
                    if (stat != null)
                    {
                        vikingStats.dodgesAttempted = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("PerfectEvade");
                    if (stat != null)
                    {
                        vikingStats.perfectDodges = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RageActivation");
                    if (stat != null)
                    {
                        vikingStats.rageActivations = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("AbilityActivation");
                    if (stat != null)
                    {
                        vikingStats.abilityActivations = (stat as SpecialActionStats).triggerCount;
                    }

                    // RageLost and AbilityLost are float amounts, and AbilityLost lands in
                    // cooldownLost.
                    stat = pstats.GetGameplayStat("RageLost");
                    if (stat != null)
                    {
                        vikingStats.rageLost = (stat as SpecialCounterStats).amount;
                    }

                    stat = pstats.GetGameplayStat("AbilityLost");
                    if (stat != null)
                    {
                        vikingStats.cooldownLost = (stat as SpecialCounterStats).amount;
                    }

                    // Ranged and melee attacks both add into the primary attack fields, starting
                    // from the fresh object's zeros, so 5 ranged plus 3 melee attempts give
                    // primaryAttackAttempts 8.
                    stat = pstats.GetGameplayStat("RangedAttack");
                    if (stat != null)
                    {
                        vikingStats.primaryAttackAttempts += (stat as DamageDealtStat).attempts;
                        vikingStats.primaryAttackDamage += (stat as DamageDealtStat).totalDamage;
                        vikingStats.primaryAttackHits += (stat as DamageDealtStat).hits;
                    }

                    stat = pstats.GetGameplayStat("MeleeAttack");
                    if (stat != null)
                    {
                        vikingStats.primaryAttackAttempts += (stat as DamageDealtStat).attempts;
                        vikingStats.primaryAttackDamage += (stat as DamageDealtStat).totalDamage;
                        vikingStats.primaryAttackHits += (stat as DamageDealtStat).hits;
                    }

                    // Rage attacks stay separate from the primary attack fields.
                    stat = pstats.GetGameplayStat("RageAttack");
                    if (stat != null)
                    {
                        vikingStats.rageAttackAttempts += (stat as DamageDealtStat).attempts;
                        vikingStats.rageAttackDamage += (stat as DamageDealtStat).totalDamage;
                        vikingStats.rageAttackHits += (stat as DamageDealtStat).hits;
                    }

                    // Only the damage total of IndirectDamage is kept; its attempts and hits are
                    // not copied.
                    stat = pstats.GetGameplayStat("IndirectDamage");
                    if (stat != null)
                    {
                        vikingStats.indirectDamageGiven += (stat as DamageDealtStat).totalDamage;
                    }

                    // For a hero, DirectDamageTaken fills the boss damage fields, while for the
                    // boss the same name fills the vikings fields.
                    stat = pstats.GetGameplayStat("DirectDamageTaken");
                    if (stat != null)
                    {
                        vikingStats.damageTakenBoss = (stat as DamageTakenStat).damageTaken;
                        vikingStats.hitsTakenBoss = (stat as DamageTakenStat).hitsTaken;
                    }

                    stat = pstats.GetGameplayStat("HazardsDamageTaken");
                    if (stat != null)
                    {
                        vikingStats.damageTakenHazard = (stat as DamageTakenStat).damageTaken;
                        vikingStats.hitsTakenHazard = (stat as DamageTakenStat).hitsTaken;
                    }

                    stat = pstats.GetGameplayStat("MinionDamageTaken");
                    if (stat != null)
                    {
                        vikingStats.damageTakenMinions = (stat as DamageTakenStat).damageTaken;
                        vikingStats.hitsTakenMinions = (stat as DamageTakenStat).hitsTaken;
                    }

                    stat = pstats.GetGameplayStat("HealDelivered");
                    if (stat != null)
                    {
                        vikingStats.healRecived = (stat as SpecialCounterStats).amount;
                    }

                    // Each rage kind's use count is read from a SpecialActionStats under its own
                    // name.
                    stat = pstats.GetGameplayStat("RageShield");
                    if (stat != null)
                    {
                        vikingStats.shieldUse = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RageMightyBlow");
                    if (stat != null)
                    {
                        vikingStats.mightyBlowUse = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RageHeal");
                    if (stat != null)
                    {
                        vikingStats.healUse = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RageRope");
                    if (stat != null)
                    {
                        vikingStats.ropeUse = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RagePoison");
                    if (stat != null)
                    {
                        vikingStats.poisonUse = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RageBerserk");
                    if (stat != null)
                    {
                        vikingStats.berserkUse = (stat as SpecialActionStats).triggerCount;
                    }

                    // Teamwork and combo counts are read the same way, one stat name per field.
                    stat = pstats.GetGameplayStat("ShieldTeamwork");
                    if (stat != null)
                    {
                        vikingStats.shieldTeamwork = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("BlowCombo");
                    if (stat != null)
                    {
                        vikingStats.mightyBlowCombo = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("HealTeamwork");
                    if (stat != null)
                    {
                        vikingStats.healTeamwork = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("RopeCombo");
                    if (stat != null)
                    {
                        vikingStats.ropeCombo = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("PoisonCombo");
                    if (stat != null)
                    {
                        vikingStats.poisonCombo = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("BerserkTeamwork");
                    if (stat != null)
                    {
                        vikingStats.berserkTeamwork = (stat as SpecialActionStats).triggerCount;
                    }

                    // Each level-up field holds the recorded trigger count of its stat.
                    stat = pstats.GetGameplayStat("LevelUpDamage");
                    if (stat != null)
                    {
                        vikingStats.levelUpDamage = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("LevelUpRage");
                    if (stat != null)
                    {
                        vikingStats.levelUpRage = (stat as SpecialActionStats).triggerCount;
                    }

                    stat = pstats.GetGameplayStat("LevelUpSpeed");
                    if (stat != null)
                    {
                        vikingStats.levelUpSpeed = (stat as SpecialActionStats).triggerCount;
                    }

                    // Adds to the list field, not to the local summary above.
                    this.vikingStats.Add(vikingStats);
                }
            }
        }

        /// <summary>
        /// Serializes the public fields, including the nested summaries, in compact form. The
        /// private constant is not written, but its value already sits in version.
        /// </summary>
        public string ToJson()
        {
            return JsonUtility.ToJson(this, false);
        }

        /// <summary>
        /// Every field keeps its default unless the matching stat exists. multikills counts
        /// entries, and upgrade only marks presence.
        /// </summary>
        [System.Serializable]
        public class BossPlayerStats
        {
            public int          aiLevel;
            public int          avatarType;
            public string       playerName;
            public int          slotId;
            public bool         isHuman;
            public int          kills;
            public bool         upgrade;
            public int          rageKills;
            public int          multikills;
            public int          timesRaged;
            public int          rageFails;
            public float        rageGainedMelee;
            public float        rageGainedRanged;
            public int          rangedAttackAttempts;
            public int          rangedAttackHits;
            public float        rangedAttackDamage;
            public int          meleeAttackAttempts;
            public int          meleeAttackHit;
            public float        meleeAttackDamage;
            public int          rageAttackAttempts;
            public int          rageAttackHit;
            public float        rageAttackDamage;
            public int          hitsTakenHazard;
            public float        damageTakenHazard;
            public int          hitsTakenVikings;
            public float        damageTakenVikings;
            public int          hitTakenMinions;
            public float        damageTakenMinions;
            /// <summary>
            /// Filled from the HealDelivered stat's amount.
            /// </summary>
            public float        healRecived;
            public int          hazardActivations;
            public int          modifiersDispeled;
            public int          ragesStopped;
            public int          abilitiesStopped;
        }

        /// <summary>
        /// Default values stand for stats never recorded. killer only marks presence, and the
        /// primary attack fields sum ranged and melee attacks.
        /// </summary>
        [System.Serializable]
        public class VikingPlayerStats
        {
            /// <summary>
            /// JsonUtility writes these fields in declaration order, which sets the key order of
            /// each viking entry.
            /// </summary>
            public int  aiLevel;
            public int  avatarType;
            public string  playerName;
            public int  slotId;
            public bool isHuman;
            public bool killer;
            public int  dodgesAttempted;
            public int  perfectDodges;
            public int  rageActivations;
            public int  abilityActivations;
            public float cooldownLost;
            public float rageLost;
            public int  primaryAttackAttempts;
            public int  primaryAttackHits;
            public float primaryAttackDamage;
            public int  rageAttackAttempts;
            public int  rageAttackHits;
            public float rageAttackDamage;
            /// <summary>
            /// Holds damage only; IndirectDamage attempts and hits are not kept.
            /// </summary>
            public float indirectDamageGiven;
            public int  levelUpDamage;
            public int  levelUpSpeed;
            public int  levelUpRage;
            public int  hitsTakenHazard;
            public float damageTakenHazard;
            public int  hitsTakenBoss;
            public float damageTakenBoss;
            public int  hitsTakenMinions;
            public float damageTakenMinions;
            public float healRecived;
            public int  shieldUse;
            public int  mightyBlowUse;
            public int  healUse;
            public int  ropeUse;
            public int  poisonUse;
            public int  berserkUse;
            public int  shieldTeamwork;
            public int  mightyBlowCombo;
            public int  healTeamwork;
            public int  ropeCombo;
            public int  poisonCombo;
            public int  berserkTeamwork;
        }

    }
}
