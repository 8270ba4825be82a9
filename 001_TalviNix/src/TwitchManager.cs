/*
 * Runs the streamer integration. Only on the match master, it follows the streamer-mode setting to
 * connect or disconnect the chat client. While connected and playing, it shows the host panel in
 * the game HUD. It launches the selected gadget from the panel or from a system-player button, one
 * gadget at a time, and a coroutine destroys each gadget once it stops playing. A match end or a
 * disconnect stops all coroutines and removes the gadget and the panel.
 */
using System.Collections;
using TalviNix.UI;
using TalviNix.Network;
using UnityEngine;

namespace TalviNix
{
    public class TwitchManager : MonoBehaviour
    {
        public StreamerGadgetParameters[] gadgets;
        public GameObject hostPanelPrefab;
        public string gadgetAction = "StreamerGadget";

        public static TwitchManager Instance;

        StreamerGadget _activeGadget;
        /// <summary>
        /// -1 means no selection. Start selects index 0 when gadgets is not empty.
        /// </summary>
        int _selectedGadgetIdx;
        StreamerHostPanel _hostPanel;
        /// <summary>
        /// Set as soon as the panel coroutine starts, so Update starts it only once. _Stop resets
        /// it.
        /// </summary>
        bool _showHud;

        public StreamerGadgetParameters SelectedGadgetParams
        {
            get
            {
                if (_selectedGadgetIdx != -1)
                {
                    return gadgets[_selectedGadgetIdx];
                }

                return null;
            }
        }

        void Awake()
        {
            Instance = this;
            _selectedGadgetIdx = -1;
        }

        void OnDestroy()
        {
            Instance = null;
            if (PlatformManager.Instance != null)
            {
                // Skipped when the platform manager no longer exists.
                PlatformManager.Instance.GameSettings.streamerMode.OnValueChanged -= _CheckStreamerMode;
            }
        }

        void Start()
        {
            // Subscribed before the first check, so later toggles of streamer mode connect or
            // disconnect.
            PlatformManager.Instance.GameSettings.streamerMode.OnValueChanged += _CheckStreamerMode;
            GameManagers.Match.OnStateChanged += _OnMatchStateChange;

            // For an empty gadgets array this does nothing, and the index stays at -1, so
            // ActivateGadget refuses.
            SelectGadget(0);
            _CheckStreamerMode();
        }

        private IEnumerator _ShowHud()
        {
            _showHud = true;
            // Waits frame by frame until the HUD menu exists.
            yield return new WaitWhile(() => Menu<GameHUD>.Instance == null);
            RectTransform widgetParent = Menu<GameHUD>.Instance.GetContainer("Streamer");
            // If the HUD has no Streamer container, no panel is made. _showHud stays true, so no
            // new attempt is made until _Stop.
            if (widgetParent != null)
            {
                GameObject hostPanelGO = Instantiate(hostPanelPrefab);
                hostPanelGO.transform.SetParent(widgetParent, false);
                _hostPanel = hostPanelGO.GetComponent<StreamerHostPanel>();
                // Assigned right after instantiation, before the panel's Start reads the manager.
                _hostPanel.streamerManager = this;
            }
        }

        void Update()
        {
            if (TwitchClient.Instance.IsConnected)
            {
                if (GameManagers.Match.GetState() == MatchManager.State.PLAY && !_showHud && hostPanelPrefab != null)
                {
                    StartCoroutine(_ShowHud());
                }

                // GetButton is true on every frame the button is held. The repeated calls are
                // refused while a gadget is active.
                if (Rewired.ReInput.players.SystemPlayer.GetButton(gadgetAction))
                {
                    ActivateGadget();
                }
            }
        }

        public void SelectGadget(int idx)
        {
            if (idx >= 0 && idx < gadgets.Length)
            {
                _selectedGadgetIdx = idx;
            }
        }

        /// <summary>
        /// Returns false when nothing is selected, outside PLAY, or while a gadget is active. It
        /// also returns false when the prefab has no StreamerGadget.
        /// </summary>
        public bool ActivateGadget()
        {
            if (_selectedGadgetIdx == -1)
            {
                return false;
            }

            if (GameManagers.Match.GetState() != MatchManager.State.PLAY)
            {
                return false;
            }

            if (_activeGadget)
            {
                return false;
            }

            var gadgetGO = GameObject.Instantiate(gadgets[_selectedGadgetIdx].prefab);
            if (gadgetGO)
            {
                StreamerGadget streamerGadget = gadgetGO.GetComponent<StreamerGadget>();
                if (streamerGadget != null)
                {
                    _activeGadget = streamerGadget;
                    _activeGadget.Play();

                    // This coroutine clears _activeGadget once the gadget stops playing, which
                    // frees the slot for the next activation.
                    StartCoroutine(_WaitForGadgetFinish());

                    return true;
                }
            }

            return false;
        }

        void _OnMatchStateChange(MatchManager.State state)
        {
            // Only END tears everything down. Other state changes leave a running gadget alone.
            if (state == MatchManager.State.END)
            {
                _Stop();
            }
        }

        void _CheckStreamerMode()
        {
            // Clients that are not master neither connect nor disconnect.
            if (GameManagers.Match != null && GameManagers.Match.IsMaster())
            {
                if (PlatformManager.Instance.GameSettings.streamerMode.Value)
                {
                    _Connect();
                }
                else
                {
                    _Disconnect();
                }
            }
        }

        void _Connect()
        {
            if (TwitchClient.Instance != null)
            {
                // The config is rebuilt from the current settings on every connect.
                TwitchClient.Instance.Config = new TwitchClientConfig()
                {
                    userName = PlatformManager.Instance.GameSettings.twitchUser.Value,
                    channelName = PlatformManager.Instance.GameSettings.twitchChannel.Value,
                    authKey = PlatformManager.Instance.GameSettings.twitchKey.Value,
                    commandPrefix = PlatformManager.Instance.GameSettings.twitchCommandPrefix.Value
                };
                TwitchClient.Instance.Connect();
            }
        }

        void _Stop()
        {
            // Stops the HUD and gadget-wait coroutines before the gadget they watch is destroyed.
            StopAllCoroutines();
            _StopGadget();
            _showHud = false;
            if (_hostPanel != null)
            {
                GameObject.Destroy(_hostPanel.gameObject);
                _hostPanel = null;
            }
        }

        void _Disconnect()
        {
            _Stop();
            // Local state is torn down before the client disconnects.
            TwitchClient.Instance.Disconnect();
        }

        void _StopGadget()
        {
            if (_activeGadget != null)
            {
                // Stop runs before Destroy, so the gadget unregisters its commands and removes its
                // widget.
                _activeGadget.Stop();
                Destroy(_activeGadget.gameObject);
                _activeGadget = null;
            }
        }

        IEnumerator _WaitForGadgetFinish()
        {
            // Checks every frame. A timed gadget ends itself, and its object is then destroyed
            // here.
            yield return new WaitWhile(() => _activeGadget.IsPlaying());
            Destroy(_activeGadget.gameObject);
            _activeGadget = null;
        }
    }
}
