/*
 * Holds inspector references for a player-selection screen: a ready button, status text, server,
 * drone and diver panels, a versus marker, and prefabs for player and server entries.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TalviNix.UI;
using PlayFab;
using PlayFab.ClientModels;
using TalviNix.Game;

namespace TalviNix
{
    public class MenuSelectPlayer : MonoBehaviour
    {
        public Button readyPlayer;
        public Text statusText;
        public GameObject serverPanel;
        public GameObject dronePanel;
        public GameObject diverPanel;
        public GameObject vsText;
        public GameObject dronePlayerPrefab;
        public GameObject diverPlayerPrefab;
        public GameObject serverEntryPrefab;

    }
}
