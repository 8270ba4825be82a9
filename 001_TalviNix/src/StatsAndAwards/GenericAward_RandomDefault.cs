/*
 * Award generator that gives a player one randomly chosen entry from a configured list when the
 * match result equals earnCondition or earnCondition is NONE. Its awards score 0, are not unique
 * and do not count toward the personal score, so any number of players can receive them and they
 * lose to any qualifying award that scores higher.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace TalviNix.StatsAndAwards
{
    [CreateAssetMenu(fileName = "DefaultRandomAward_Default", menuName = "TalviNix/Config/Awards/DefaultRandomAward_Default")]
    public class GenericAward_RandomDefault : TalviNix.StatsAndAwards.PlayerAwardBase
    {
        [SerializeField]
        PlayerFaction _playerFaction;

        public MatchMode.MatchResult earnCondition;

        [Header("Default Award List")]
        public List<AwardDataReadable> defaultAwards;

        public override PlayerFaction PlayerFaction => _playerFaction;

        public override int ContainedAwardsCount => defaultAwards.Count;

        public override AwardDataReadable GetAwardDataFromIdx(int idx)
        {
            // Out-of-range indices are clamped: with three entries, 5 becomes 2 and -1 becomes 0.
            idx = Mathf.Clamp(idx, 0, defaultAwards.Count - 1);
            return new AwardDataReadable
            {
                icon = defaultAwards[idx].icon,
                description = defaultAwards[idx].description,
                title = defaultAwards[idx].title
            };
        }

        public override TalviNix.StatsAndAwards.AwardDataOut Initialise(ref PlayerStatsCollection playerStatsCollection, IGameRoomPlayer player, int offset)
        {
            // Seeded from the current millisecond (0 to 999), so players evaluated within the same
            // millisecond get the same pick. The result lies in this generator's block as offset +
            // index.
            int index = new System.Random(DateTime.Now.Millisecond).Next(0, defaultAwards.Count);
            return (earnCondition == playerStatsCollection.result || earnCondition == MatchMode.MatchResult.NONE)
                ? new TalviNix.StatsAndAwards.AwardDataOut(0, offset + index, offset)
                {
                    description = defaultAwards[index].description,
                    title = defaultAwards[index].title,
                    unique = false
                }
            : TalviNix.StatsAndAwards.AwardDataOut.Default;
        }
    }
}
