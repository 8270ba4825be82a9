/*
 * Game state manager that keeps one reference per game state and, on Start, raises background
 * loading priority and activates the boot state before any other.
 */
using TalviNix.Game;
using UnityEngine;

namespace TalviNix
{
    public class BossgardGameStateManager : GameStateManager
    {
        public GameStateBoot bootState;
        public GameStateMenu menuState;
        public GameStateJoin joinState;
        public GameStateLobby lobbyState;
        public GameStateCampaign campaignState;
        public GameStateModeLaunch introState;

        private void Start()
        {
            Application.backgroundLoadingPriority = ThreadPriority.High;
            GameState<GameStateBoot>.Activate();
        }
    }
}
