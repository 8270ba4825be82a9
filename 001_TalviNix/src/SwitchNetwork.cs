/*
 * Switch network layer that keeps _activeLobby in step with lobby calls. Each lobby override runs
 * the base behavior first, then sets or clears the active lobby locally. It also declares a custom
 * yield instruction that never keeps a coroutine waiting.
 */
using System.Threading;
using Photon.Realtime;
using UnityEngine;
using TalviNix.Game;
using TalviNix.Network;
using TalviNix.Utils;
using TalviNix.UI;

namespace TalviNix
{
    public class SwitchNetworkUseRequest : CustomYieldInstruction
    {
        /// <summary>
        /// Always false, so a coroutine yielding this instruction carries on at the first check.
        /// </summary>
        public override bool keepWaiting
        {
            get { return false; }
        }
    }

    public class SwitchNetwork : PlatformNetwork
    {
        public override void CreateLobby(LobbyPrivacyType type, int maxPlayers)
        {
            base.CreateLobby(type, maxPlayers);
            // Records a plain Lobby as active right after the base call, without waiting for any
            // callback.
            _activeLobby = new PlatformNetwork.Lobby();
        }

        public override void LeaveLobby()
        {
            base.LeaveLobby();
            _activeLobby = null;
        }

        public override void JoinLobby(Lobby lobby)
        {
            base.JoinLobby(lobby);
            // The caller's lobby object becomes the active lobby as soon as the base join returns.
            _activeLobby = lobby;
        }

        private bool _refreshing;
        private int _requestCount;
        private const float _disableTimeout = 30f;
        private SwitchNetworkUseRequest _useRequest;
        private bool _processingRequest;
        private Thread _networkCheckThread;
        private NetworkDisconnectReason _reason;
        private bool _networkAvailable;
    }
}
