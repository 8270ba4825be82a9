/*
 * Collects each player's final award title and slot id into a list held in a field, since
 * JsonUtility serializes objects rather than bare lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.StatsAndAwards
{
    [Serializable]
    internal struct JsonListWrapper
    {
        public List<PlayerAwardDataJson> awardsData;

        public JsonListWrapper(List<PlayerResultData> dataReadables)
        {
            awardsData = new List<PlayerAwardDataJson>();
            foreach (PlayerResultData resultData in dataReadables)
            {
                awardsData.Add(new PlayerAwardDataJson(resultData.finalAward, resultData.player.SlotId));
            }
        }
    }
}
