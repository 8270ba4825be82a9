/*
 * Builds the parameter object for the disconnect menu, either from an explicit message or from a
 * reason mapped to a localized message key. Both Create overloads fill and return the same static
 * instance, so a second Create before the menu reads the first replaces its values. Reasons
 * without a mapped key get an empty message and are recorded as NoSpecificReason.
 */
using TalviNix;
using TalviNix.UI;

namespace TalviNix
{
    public class NetworkDisconnectMenuParams : MenuParameters
    {
        /// <summary>
        /// Localization keys passed to TryGetLocalizedText by the reason-based Create overload.
        /// </summary>
        public const string c_reasonConnectionDown = "network_message_connectionlost";
        public const string c_reasonServerShutdown = "network_message_shutdown";
        public const string c_reasonServerNetworkDown = "network_message_networkdown";
        public const string c_reasonServerNetworkDisconnected = "network_message_networkdced";
        public const string c_dmmPleaseRestart = "dmm_message_restart";

        //====================================
        //fields
        public string message;
        /// <summary>
        /// Seconds the menu waits before running onEndAction and hiding; below zero it stays open.
        /// </summary>
        public float displayTime;
        public System.Action onEndAction;
        public NetworkDisconnectReason reason;
        /// <summary>
        /// Shared instance; every Create overwrites all four fields, setting onEndAction to null
        /// when none is given.
        /// </summary>
        private static NetworkDisconnectMenuParams s_params = null;

        //====================================
        //interface
        public static NetworkDisconnectMenuParams Create(string message, float displayTime, System.Action onEndAction = null, NetworkDisconnectReason reason = NetworkDisconnectReason.NoSpecificReason)
        {
            if(s_params == null)
            {
                s_params = new NetworkDisconnectMenuParams();
            }

            s_params.message = message;
            s_params.displayTime = displayTime;
            s_params.onEndAction = onEndAction;
            s_params.reason = reason;

            return s_params;
        }

        /// <summary>
        /// Maps five reasons to localized messages and keeps the reason; for example ConnectionLost
        /// looks up the connectionlost key and stays ConnectionLost.
        /// </summary>
        public static NetworkDisconnectMenuParams Create(NetworkDisconnectReason reason, float displayTime, System.Action onEndAction = null)
        {

            switch (reason)
            {
                case NetworkDisconnectReason.NetworkDown:
                    return Create(LocalizationManager.Instance.TryGetLocalizedText(c_reasonServerNetworkDown),
                    displayTime, onEndAction, reason);
                case NetworkDisconnectReason.DisconnectedFromNetwork:
                    return Create(LocalizationManager.Instance.TryGetLocalizedText(c_reasonServerNetworkDisconnected),
                    displayTime, onEndAction, reason);
                case NetworkDisconnectReason.ServerShutdown:
                    return Create(LocalizationManager.Instance.TryGetLocalizedText(c_reasonServerShutdown),
                    displayTime, onEndAction, reason);
                case NetworkDisconnectReason.ConnectionLost:
                    return Create(LocalizationManager.Instance.TryGetLocalizedText(c_reasonConnectionDown),
                    displayTime, onEndAction, reason);
                case NetworkDisconnectReason.DMM_AuthFail:
                    return Create(LocalizationManager.Instance.TryGetLocalizedText(c_dmmPleaseRestart),
                    displayTime, onEndAction, reason);
                default:
                    // Unmapped reasons, for example PS4_AgeRestricted, are stored as
                    // NoSpecificReason, so the disconnect menu takes its default layout branch
                    // rather than the notice branch.
                    return Create("", displayTime, onEndAction, NetworkDisconnectReason.NoSpecificReason);
            };

        }
    }
}
