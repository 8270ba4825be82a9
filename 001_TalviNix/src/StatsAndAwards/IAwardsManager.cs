/*
 * Exposes a stats collector, a readiness flag, and a callback-based lookup of the award display
 * data for a player.
 */
using System;

namespace TalviNix.StatsAndAwards
{
    public interface IAwardsManager
    {
        void GetAwardDataReadable(IGameRoomPlayer player, Action<AwardDataReadable> returnAction);
        StatsCollector Collector
        {
            get;
        }
        bool AwardsDataReady
        {
            get;
        }

    }
}
