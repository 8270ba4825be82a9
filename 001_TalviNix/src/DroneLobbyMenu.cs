/*
 * Holds data and inspector references for a drone lobby screen. Neither type has behaviour of its
 * own beyond GuardianPlayer's constructor copying its arguments into fields.
 */
using TalviNix;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace TalviNix
{
    /// <summary>
    /// One lobby participant: its player id, ready flag, avatar type index, lobby hero avatar and
    /// color.
    /// </summary>
    public class GuardianPlayer
    {
        public HeroAvatar lobbyAvatar;
        public int avatarType;
        public int playerId;
        public bool ready;
        public Color color;

        public GuardianPlayer(int playerId, bool ready, int avatarType, HeroAvatar lobbyAvatar, Color color)
        {
            this.avatarType = avatarType;
            this.playerId = playerId;
            this.ready = ready;
            this.lobbyAvatar = lobbyAvatar;
            this.color = color;
        }
    }

    public class DroneLobbyMenu : MonoBehaviour
    {
        public GameObject statusButtons;
        public GameObject droneSelection;
        public Text statusText;
        public GameObject serverPanel;
        public GameObject serverEntryPrefab;
        public GameObject serverHostPrefab;
        public HeroAvatar[] heroAvatars;
        public GameObject playButton;

        /// <summary>
        /// UI sound events for navigation, connecting, servers appearing or disappearing, and
        /// readiness.
        /// </summary>
        [Header("UI Sound Events")]
        public SoundManager.UIEvent nextButtonSound;
        public SoundManager.UIEvent previousButtonSound;
        public SoundManager.UIEvent connectSound;
        public SoundManager.UIEvent serverAvailableSound;
        public SoundManager.UIEvent serverRemovedSound;
        public SoundManager.UIEvent readySound;

    }
}
