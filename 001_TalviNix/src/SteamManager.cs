#region Using Declarations
using UnityEngine;
using System;
using Photon;
using Steamworks;
#endregion


namespace TalviNix
{
    /// <summary>
    ///     Steam platform specific entry point with Steam callbacks and game start / exit.
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamManager : PlatformAPI
    {
        #region Manager

        private static SteamManager s_instance;
        /// <summary>
        /// On first access with no instance, this creates a persistent GameObject whose Awake runs
        /// initialization.
        /// </summary>
        private static SteamManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    return (new GameObject("SteamManager")).AddComponent<SteamManager>();
                }
                else
                {
                    return s_instance;
                }
            }
        }
        // This is all that's necessary to track if we successfully initialized
        private static bool s_EverInialized;

        private bool m_bInitialized;
        public static bool Initialized
        {
            get
            {
                return Instance.m_bInitialized;
            }
        }

        private Steamworks.SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        #endregion

        private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
        {
            Debug.LogWarning(pchDebugText);
        }
        private void Awake()
        {
            // Only the first instance is kept; duplicates destroy themselves before they can touch
            // the API.
            if (s_instance)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = this;

            if (s_EverInialized)
            {
                throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
            }

            // Add an event listener to this component that will stay alive throughout the game
            DontDestroyOnLoad(gameObject);

            // We want to actively ensure that the correct version of Steamworks.NET (returns false if the wrong version of SteamworksNET is being run against this build).
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            // Also ensures that the user has a version of the Steam Client that is compatible with the SteamAPI version being used.
            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.

                // See the Valve documentation for more information: https://partner.steamgames.com/doc/api/steam_api#SteamAPI_RestartAppIfNecessary
                if (SteamAPI.RestartAppIfNecessary((AppId_t)865980))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (System.DllNotFoundException e)
            { // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

                Application.Quit();
                return;
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
            // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            bool bIsInitialized = SteamAPI.Init();
            if (!bIsInitialized)
            {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

                return;
            }

            // Initialization counts as successful only if an auth ticket is obtained. Without one,
            // Update and the callbacks stay inactive.
            _authTicketHex = GetSteamAuthTicket(out _hAuthTicket);
            m_bInitialized = _hAuthTicket != HAuthTicket.Invalid;

            if (!m_bInitialized)
            {
                Debug.LogError("[Steamworks.NET] GetSteamAuthTicket() failed", this);
                return;
            }

            // Set last, so a failed Init or ticket leaves a second attempt possible.
            s_EverInialized = true;
        }

        Photon.Realtime.AuthenticationValues LoadBalancingClient_CrateAuthValuesEvent()
        {
            Photon.Realtime.AuthenticationValues steamAuthValue = new Photon.Realtime.AuthenticationValues()
            {
                UserId = SteamUser.GetSteamID().ToString(),
                AuthType = Photon.Realtime.CustomAuthenticationType.Steam
            };

            steamAuthValue.AddAuthParameter("ticket", _authTicketHex);

            return steamAuthValue;
        }

        protected Steamworks.Callback<Steamworks.GamepadTextInputDismissed_t> _gamepadTextInputDismissed;

        /// <summary>
        /// Returns the ticket as lowercase hex, two characters per byte. For example, bytes 0x0A
        /// 0xFF become "0aff".
        /// </summary>
        public string GetSteamAuthTicket(out HAuthTicket hAuthTicket)
        {
            byte[] buffer = new byte[1024];
            uint pcbTicket;
            hAuthTicket = SteamUser.GetAuthSessionTicket(buffer, buffer.Length, out pcbTicket);

            // Trims the 1024-byte buffer down to the ticket length that Steam reports.
            Array.Resize(ref buffer, (int)pcbTicket);
            var ticket = new System.Text.StringBuilder();
            for (int i = 0; i < pcbTicket; i++)
            {
                ticket.AppendFormat("{0:x2}", buffer[i]);
            }
            return ticket.ToString();
        }

        protected Steamworks.HAuthTicket _hAuthTicket;
        private string _authTicketHex;
        private void OnEnable()
        {
            // Covers re-enabling after the instance reference was cleared, without running Awake
            // again.
            if (s_instance == null)
            {
                s_instance = this;
            }

            if (!m_bInitialized)
            {
                return;
            }

            if (m_SteamAPIWarningMessageHook == null)
            {
                // Set up our callback to receive warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to receive warnings.
                m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }


            // Registered on every enable, after initialization succeeded, so gamepad text input
            // results are delivered.
            _gamepadTextInputDismissed =
                Steamworks.Callback<Steamworks.GamepadTextInputDismissed_t>.Create(_OnGamepadTextInputDismissed);
        }

        // OnDestroy is called when the SteamManager game object is destroyed.
        private void OnDestroy()
        {
            // Duplicates that were destroyed in Awake must not shut down the API owned by the real
            // instance.
            if (s_instance != this)
            {
                return;
            }

            s_instance = null;

            if (!m_bInitialized)
            {
                return;
            }
            // The ticket is cancelled before shutdown, while the API can still process the call.
            Steamworks.SteamUser.CancelAuthTicket(_hAuthTicket);
            // Shutdown the Steamworks API.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            SteamAPI.Shutdown();
        }

        private void Update()
        {
            if (!m_bInitialized)
            {
                return;
            }

            // Run Steam client callbacks every frame.
            // This will invoke any registered callback/result handlers or their equivalent methods.
            // For more specific information on this function refer to Valve's documentation:
            // https://partner.steamgames.com/doc/api/steam_api#SteamAPI_RunCallbacks
            SteamAPI.RunCallbacks();
        }

        /// <summary>
        /// Initializes the Steam API.
        /// </summary>
        /// <returns></returns>
        public override bool Initialize()
        {
            return base.Initialize();
        }

        /// <summary>
        ///     Gets the system language.
        /// </summary>
        /// <returns>System language.</returns>
        public override string GetSystemLanguage()
        {
            // Steam returns its own language identifiers. A few are mapped below to the names this
            // game uses, and all others pass through unchanged.
            string r = "";

            if (Initialized)
            {
                r = SteamApps.GetCurrentGameLanguage();

                // apply custom rules
                switch (r)
                {
                    case "brazilian": r = "portuguese"; break;
                    case "schinese": r = "chinese"; break;
                    case "koreana": r = "korean"; break;
                    case "latam": r = "spanish_la"; break;
                }

                return r;
            }
            else
            {
                // Without Steam, the platform-independent language detection is used.
                return base.GetSystemLanguage();
            }
        }

        public override bool ShowOnScreenKeyboard(KeyboardTextType textType, KeyboardLineMode mode, string desc, int maxCharacters, string existingText, Action<bool, string> editEndedCallback)
        {
            if (Initialized == false)
            {
                return false;
            }

            // Only one keyboard request is tracked, and a new one replaces the previous callback.
            _currentInputCallback = editEndedCallback;
            return SteamUtils.ShowGamepadTextInput(textType == KeyboardTextType.Numeric ? EGamepadTextInputMode.k_EGamepadTextInputModePassword :
                                                   EGamepadTextInputMode.k_EGamepadTextInputModeNormal,
                                    mode == KeyboardLineMode.Single ? EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine :
                                                       EGamepadTextInputLineMode.k_EGamepadTextInputLineModeMultipleLines, desc, (uint)maxCharacters, existingText);
        }

        private Action<bool, string> _currentInputCallback;

        void _OnGamepadTextInputDismissed(GamepadTextInputDismissed_t pCallback)
        {
            string result = "";
            // If the input was cancelled, the callback gets false and an empty string.
            if (pCallback.m_bSubmitted)
            {
                uint length = SteamUtils.GetEnteredGamepadTextLength();
                SteamUtils.GetEnteredGamepadTextInput(out result, pCallback.m_unSubmittedText + 1);
            }
            if (_currentInputCallback != null)
                _currentInputCallback(pCallback.m_bSubmitted, result);
        }
    }
} // namespace TalviNix
