/*
 * Menu action that hides itself and asks the progression campaign to replay its current entry.
 */
using UnityEngine;

namespace TalviNix.UI
{
    public class ReplayCampaignMenu : SimpleMenu<ReplayCampaignMenu>
    {
        public void Replay()
        {
            Hide();

            Progression.ProgressionCampaign CampaignMatch = GameManagers.Progression.Campaign;

            CampaignMatch.ReplayCurrent();
        }
    }
}
