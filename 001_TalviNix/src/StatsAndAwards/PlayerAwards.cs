/*
 * Defines the award generator contract and the polarized generators built on it. A generator owns
 * ContainedAwardsCount consecutive indices; Initialise receives the start of that block and
 * returns an AwardDataOut, where a negative score means no award, and GetAwardDataFromIdx turns a
 * position inside the block back into display data. The polarized bases compare a player's stat
 * value from the overridable GetPlayerValue against the faction, giving the high entry at offset
 * or the low entry at offset + 1. The concrete awards supply GetPlayerValue and set their faction
 * in OnEnable.
 */
using System;
using UnityEngine;

#region AWARD BASES
namespace TalviNix.StatsAndAwards
{
    public abstract class PlayerAwardBase : ScriptableObject
    {
        public abstract PlayerFaction PlayerFaction { get; }

        /// <summary>
        /// Width of this generator's slice of the flat award index; the manager adds these counts
        /// in list order to find each slice's start.
        /// </summary>
        public abstract int ContainedAwardsCount { get; }

        /// <summary>
        /// idxOffset is the slice start; a score below 0 is treated as no award.
        /// </summary>
        public abstract AwardDataOut Initialise(ref PlayerStatsCollection playerStatsCollection, IGameRoomPlayer player, int idxOffset);
        public abstract AwardDataReadable GetAwardDataFromIdx(int idx);
    }

    /// <summary>
    /// generatedIdx is the flat index of the exact award to display; awardGeneratorIdx is the start
    /// index of the generator that made it, shared by its variants, and is what the uniqueness and
    /// global-best checks group on.
    /// </summary>
    [Serializable]
    public struct AwardDataOut
    {
        [HideInInspector]
        public float score;

        [HideInInspector]
        public bool personalScore;

        public string title, description;
        [HideInInspector]
        public bool unique;
        [HideInInspector]
        public int generatedIdx;
        [HideInInspector]
        public int awardGeneratorIdx;

        /// <summary>
        /// Leaves unique true and personalScore false; object-initializer callers override them as
        /// needed.
        /// </summary>
        public AwardDataOut(float score, int generatedIdx, int awardGeneratorIdx)
        {
            personalScore = false;
            this.score = score;
            this.title = "";
            this.description = "";
            this.unique = true;
            this.generatedIdx = generatedIdx;
            this.awardGeneratorIdx = awardGeneratorIdx;
        }

        /// <summary>
        /// Score -1 marks no award and is dropped by CalculateAwardsList.
        /// </summary>
        public static AwardDataOut Default => new AwardDataOut(-1, -1, -1);
    }

    public abstract class PlayerAwardPolarized : PlayerAwardBase
    {
        [Header("Positive Award")]
        public AwardProperties highValuesAward;
        [Header("Negative Award")]
        public AwardProperties lowValuesAward;

        /// <summary>
        /// Players with faction NONE are removed before awards are calculated, so a generator left
        /// at NONE never matches anyone.
        /// </summary>
        [SerializeField, ReadOnly]
        protected PlayerFaction _playerFaction = PlayerFaction.NONE;

        public override int ContainedAwardsCount => 2;
        public override PlayerFaction PlayerFaction => _playerFaction;

        /// <summary>
        /// Returning NaN keeps a player out of the average, and a NaN for the player being judged
        /// gives no award.
        /// </summary>
        protected virtual float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            return 0;
        }

        public override AwardDataOut Initialise(ref PlayerStatsCollection playerStatsCollection, IGameRoomPlayer player, int offset)
        {
            // A missing or empty stats list gives no award.
            if (playerStatsCollection.playerStats == null || playerStatsCollection.playerStats.Count == 0)
            {
                return AwardDataOut.Default;
            }

            float playerValue = 0;
            float totalValue = 0;
            float averageValue = 0;
            float maxValue = float.NaN;
            float minValue = float.NaN;
            int totalCount = 0;

            foreach(PlayerGameplayStats playerStat in playerStatsCollection.playerStats)
            {
                if(playerStat.Player.Faction == _playerFaction)
                {
                    float tmpValue = GetPlayerValue(ref playerStatsCollection, playerStat.Player);
                    if(playerStat.Player == player)
                    {
                        playerValue = tmpValue;
                        if (float.IsNaN(playerValue))
                            return AwardDataOut.Default;
                    }
                    if (!float.IsNaN(tmpValue))
                    {
                        totalCount++;
                        totalValue += tmpValue;
                        if (float.IsNaN(maxValue) || maxValue < tmpValue)
                            maxValue = tmpValue;
                        if (float.IsNaN(minValue) || tmpValue < minValue)
                            minValue = tmpValue;
                    }
                }
            }

            // Average over same-faction players with a non-NaN value, the judged player included.
            // Example: values 10, 20 and 30 give 20; a player at 30 is 10 above, and with
            // legitimacyThreshold up to 10 gets the high award scoring 10 * importanceMultiplier
            // at offset. A player exactly at the average gets nothing.
            averageValue = totalValue / totalCount;

            if(playerValue > averageValue)
            {
                if(Math.Abs(playerValue - averageValue) >= highValuesAward.legitimacyThreshold)
                {
                    return new AwardDataOut
                    {
                        personalScore = highValuesAward.personalScore,
                        description = highValuesAward.description,
                        title = highValuesAward.title,
                        score = Math.Abs(playerValue - averageValue) * highValuesAward.importanceMultiplier,
                        unique = true,
                        generatedIdx = offset,
                        awardGeneratorIdx = offset
                    };
                }
            }
            else if(playerValue < averageValue)
            {
                // Mirrored test: in the example a player at 10 gets the low award at offset + 1,
                // still with awardGeneratorIdx offset.
                if (Math.Abs(playerValue - averageValue) >= lowValuesAward.legitimacyThreshold)
                {
                    return new AwardDataOut
                    {
                        personalScore = lowValuesAward.personalScore,
                        description = lowValuesAward.description,
                        title = lowValuesAward.title,
                        score = Math.Abs(playerValue - averageValue) * lowValuesAward.importanceMultiplier,
                        unique = true,
                        generatedIdx = (offset + 1),
                        awardGeneratorIdx = offset
                    };
                }
            }

            return AwardDataOut.Default;
        }

        /// <summary>
        /// 0 is the high award, 1 the low one; any other index gives an empty AwardDataReadable.
        /// </summary>
        public override AwardDataReadable GetAwardDataFromIdx(int idx)
        {
            if(idx == 0)
            {
                return new AwardDataReadable
                {
                    icon = highValuesAward.icon,
                    description = highValuesAward.description,
                    title = highValuesAward.title
                };
            }
            else if(idx == 1)
            {
                return new AwardDataReadable
                {
                    icon = lowValuesAward.icon,
                    description = lowValuesAward.description,
                    title = lowValuesAward.title
                };
            }
            return new AwardDataReadable();
        }
    }

    /// <summary>
    /// Scores a player by position within the faction's value range rather than by distance from
    /// the average, and can fall back to a fixed average when fewer than two players have a valid
    /// value.
    /// </summary>
    public abstract class VikingAwardPolarized : PlayerAwardPolarized
    {
        [Header("Global Average")]
        public bool useGlobalAverage = true;
        /// <summary>
        /// Used only when fewer than two valid values exist and useGlobalAverage is set; otherwise
        /// such a match gives no award.
        /// </summary>
        public float globalAverageValue;

        protected const float c_invalid = float.NaN;

        public override AwardDataOut Initialise(ref PlayerStatsCollection playerStatsCollection, IGameRoomPlayer player, int offset)
        {
            if (playerStatsCollection.playerStats == null || playerStatsCollection.playerStats.Count == 0)
            {
                return AwardDataOut.Default;
            }

            float playerValue = 0;
            float totalValue = 0;
            float averageValue = 0;
            float maxValue = float.NaN;
            float minValue = float.NaN;
            float invertedLerpValue = 0;
            int totalCount = 0;

            foreach (PlayerGameplayStats playerStat in playerStatsCollection.playerStats)
            {
                if (playerStat.Player.Faction == _playerFaction)
                {
                    float tmpValue = GetPlayerValue(ref playerStatsCollection, playerStat.Player);
                    if (playerStat.Player == player)
                    {
                        playerValue = tmpValue;
                        if (float.IsNaN(playerValue))
                            return AwardDataOut.Default;
                    }
                    if (!float.IsNaN(tmpValue))
                    {
                        totalCount++;
                        totalValue += tmpValue;
                        if (float.IsNaN(maxValue) || maxValue < tmpValue)
                            maxValue = tmpValue;
                        if (float.IsNaN(minValue) || tmpValue < minValue)
                            minValue = tmpValue;
                    }
                }
            }

            if (totalCount > 1)
                averageValue = totalValue / totalCount;
            else if (useGlobalAverage)
                averageValue = globalAverageValue;
            else
                return AwardDataOut.Default;

            // InverseLerp places the player in the min-max range, clamped to 0..1, and the
            // distance from the middle gives 0 to 0.5. Example: min 10, max 30, player 25 gives
            // 0.75, so 0.25; a player at 30 gives 0.5. With one valid value min equals max,
            // Unity's InverseLerp returns 0 and the result is 0.5. Thresholds here are on that 0
            // to 0.5 scale.
            invertedLerpValue = Math.Abs(Mathf.InverseLerp(minValue, maxValue, playerValue) - 0.5f);

            // The average only picks high or low; threshold and score both use invertedLerpValue.
            if (playerValue > averageValue)
            {
                if (invertedLerpValue >= highValuesAward.legitimacyThreshold)
                {
                    return new AwardDataOut
                    {
                        personalScore = highValuesAward.personalScore,
                        description = highValuesAward.description,
                        title = highValuesAward.title,
                        score = invertedLerpValue * highValuesAward.importanceMultiplier,
                        unique = true,
                        generatedIdx = offset,
                        awardGeneratorIdx = offset
                    };
                }
            }
            else if (playerValue < averageValue)
            {
                if (Math.Abs(Mathf.InverseLerp(minValue, maxValue, playerValue) - 0.5f) >= lowValuesAward.legitimacyThreshold)
                {
                    return new AwardDataOut
                    {
                        personalScore = lowValuesAward.personalScore,
                        description = lowValuesAward.description,
                        title = lowValuesAward.title,
                        score = invertedLerpValue * lowValuesAward.importanceMultiplier,
                        unique = true,
                        generatedIdx = (offset + 1),
                        awardGeneratorIdx = offset
                    };
                }
            }

            return AwardDataOut.Default;
        }
    }

    /// <summary>
    /// Judges the BOSS player's own value alone: its sign picks the high or low award, and value
    /// times importanceMultiplier must strictly exceed legitimacyThreshold.
    /// </summary>
    public abstract class BossAwardPolarized : PlayerAwardPolarized
    {
        private void OnEnable()
        {
            _playerFaction = PlayerFaction.BOSS;
        }

        public override AwardDataOut Initialise(ref PlayerStatsCollection playerStatsCollection, IGameRoomPlayer player, int offset)
        {
            if (playerStatsCollection.playerStats == null || playerStatsCollection.playerStats.Count == 0)
            {
                return AwardDataOut.Default;
            }

            float playerValue = 0;

            foreach (PlayerGameplayStats playerStat in playerStatsCollection.playerStats)
            {
                if (playerStat.Player.Faction == _playerFaction && playerStat.Player == player)
                {
                    float tmpValue = GetPlayerValue(ref playerStatsCollection, playerStat.Player);
                    // A value of exactly 0 gives no award; a player missing from the list keeps
                    // playerValue 0 and falls to the low branch.
                    if (tmpValue == 0)
                        return AwardDataOut.Default;

                    playerValue = tmpValue;
                    break;
                }
            }

            if(playerValue > 0)
            {
                // Example: value 4, multiplier 2, threshold 5 gives 8 > 5, so the high award
                // scores 8; -4 with the same low-award settings also scores 8 through the absolute
                // value.
                if ((playerValue * highValuesAward.importanceMultiplier) > highValuesAward.legitimacyThreshold)
                {
                    return new AwardDataOut
                    {
                        personalScore = highValuesAward.personalScore,
                        description = highValuesAward.description,
                        title = highValuesAward.title,
                        score = playerValue * highValuesAward.importanceMultiplier,
                        unique = true,
                        generatedIdx = offset,
                        awardGeneratorIdx = offset
                    };
                }
            }
            else
            {
                if (Math.Abs(playerValue * lowValuesAward.importanceMultiplier) > lowValuesAward.legitimacyThreshold)
                {
                    return new AwardDataOut
                    {
                        personalScore = lowValuesAward.personalScore,
                        description = lowValuesAward.description,
                        title = lowValuesAward.title,
                        score = Math.Abs(playerValue) * lowValuesAward.importanceMultiplier,
                        unique = true,
                        generatedIdx = (offset + 1),
                        awardGeneratorIdx = offset
                    };
                }
            }
            return AwardDataOut.Default;

        }
    }
#endregion

#region AWARDS

    [CreateAssetMenu(fileName = "VikingAward_Accuracy", menuName = "TalviNix/Config/Awards/VikingAward_Accuracy")]
    public class VikingAward_Accuracy : VikingAwardPolarized
    {
        /// <summary>
        /// CalculateAwardsList only asks this generator about HERO players.
        /// </summary>
        private void OnEnable()
        {
            _playerFaction = PlayerFaction.HERO;
        }

        /// <summary>
        /// Averages hit accuracy over attack types with at least one attempt. Example: ranged 0.5
        /// and melee 0.9, no rage or crit attempts, gives 0.7. No attempts or no stats give 0,
        /// which still counts in the faction average.
        /// </summary>
        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            int totalWeapons = 0;
            float totalAccuracy = 0;

            PlayerGameplayStats playerStats = stats.playerStats.Find((p) => p.Player == player);
            if (playerStats != null)
            {
                DamageDealtStat damageStats = playerStats.GetGameplayStat("RangedAttack") as DamageDealtStat;
                if (damageStats != null && damageStats.attempts > 0)
                {
                    totalWeapons++;
                    totalAccuracy += damageStats.GetHitAccuracy();
                }
                damageStats = playerStats.GetGameplayStat("MeleeAttack") as DamageDealtStat;
                if (damageStats != null && damageStats.attempts > 0)
                {
                    totalWeapons++;
                    totalAccuracy += damageStats.GetHitAccuracy();
                }
                damageStats = playerStats.GetGameplayStat("RageAttack") as DamageDealtStat;
                if (damageStats != null && damageStats.attempts > 0)
                {
                    totalWeapons++;
                    totalAccuracy += damageStats.GetHitAccuracy();
                }
                damageStats = playerStats.GetGameplayStat("CritAttack") as DamageDealtStat;
                if (damageStats != null && damageStats.attempts > 0)
                {
                    totalWeapons++;
                    totalAccuracy += damageStats.GetHitAccuracy();
                }
                return (totalWeapons > 0) ? totalAccuracy / totalWeapons : 0;
            }
            return 0;
        }
    }

    [CreateAssetMenuAttribute(fileName = "VikingAward_AbilityUse", menuName = "TalviNix/Config/Awards/VikingAward_AbilityUse")]
    public class VikingAward_AbilityUse : VikingAwardPolarized
    {
        private void OnEnable()
        {
            _playerFaction = PlayerFaction.HERO;
        }

        /// <summary>
        /// Value is the AbilityActivation trigger count, or 0 when the stat or the player's stats
        /// are missing.
        /// </summary>
        protected override float GetPlayerValue(ref PlayerStatsCollection stats, IGameRoomPlayer player)
        {
            PlayerGameplayStats playerStats = stats.playerStats.Find((p) => p.Player == player);
            if (playerStats != null)
            {
                float activationCount = 0;

                SpecialActionStats actionStats = playerStats.GetGameplayStat("AbilityActivation") as SpecialActionStats;
                if (actionStats != null)
                {
                    activationCount += actionStats.triggerCount;
                }

                return activationCount;
            }
            return 0;
        }
    }
#endregion
}
