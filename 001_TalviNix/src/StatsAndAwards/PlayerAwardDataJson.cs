/*
 * A serializable pair of a player slot id and an award title; the second constructor accepts a
 * description but does not store it.
 */
using System;

namespace TalviNix.StatsAndAwards
{
    [Serializable]
    public struct PlayerAwardDataJson
    {
        public int      playerSlotId;
        public string   awardTitle;

        public PlayerAwardDataJson(AwardDataOut dataOut, int slotId)
        {
            playerSlotId = slotId;
            awardTitle = dataOut.title;
        }

        public PlayerAwardDataJson(int playerId, string title, string description)
        {
            playerSlotId = playerId;
            awardTitle = title;
        }
    }
}
