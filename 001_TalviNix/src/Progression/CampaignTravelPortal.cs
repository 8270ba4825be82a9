using TalviNix.Game;
using UnityEngine;

namespace TalviNix.Progression
{
    /// <summary>
    /// A way out of a campaign room to travelDestination. The trip loads the next room in the
    /// background; the room is switched to either as soon as it is ready or only once
    /// ActivateRoom(true) is called, for example after a teleport cutscene.
    /// </summary>
    public class CampaignTravelPortal : MonoBehaviour
    {
        public TravelDestinations travelDestination;

        /// <summary>
        /// Starts the trip; with activateRoom false the loaded room waits for ActivateRoom.
        /// </summary>
        public void ActivateTraveler(bool activateRoom)
        {
            GameStateCampaign campaign = GameState<GameStateCampaign>.Instance;
            if (campaign == null)
            {
                return;
            }

            campaign.ActivateRoom = activateRoom;
            campaign.GoToCampaignDestination(travelDestination);
        }

        public void ActivateRoom(bool activate)
        {
            GameStateCampaign campaign = GameState<GameStateCampaign>.Instance;
            if (campaign != null)
            {
                campaign.ActivateRoom = activate;
            }
        }
    }
}
