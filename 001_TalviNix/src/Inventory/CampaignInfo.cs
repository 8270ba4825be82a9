/*
 * Game-mode asset for a campaign, adding its chapter count, whether it can be replayed and its
 * place in the progression order, and creating ItemCampaign items.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "CampaignInfo", menuName = "TalviNix/Inventory/CampaignInfo")]
    public class CampaignInfo : GameModeInfo
    {
        public int chaptersCount;

        public bool replayable;

        public int progressionOrder;

        public override Item CreateItem()
        {
            return new ItemCampaign() { info = this };
        }
    }
}
