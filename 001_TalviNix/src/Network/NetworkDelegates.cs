/*
 * Declares delegate signatures for network callbacks: a dropped Bolt connection, a failed or
 * successful join to a Photon session, a listing of open matches with its token manager, and a
 * Twitch command with its caller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Network
{
    public delegate void DisconnectHandler(BoltConnection connection);
    public delegate void JoinGameFailedHandler(string reason);
    public delegate void JoinGameSuccessHandler(BoltConnection connection, UdpKit.Platform.Photon.PhotonSession photonSession);
    public delegate void MatchesListHandler(List<UdpKit.Platform.Photon.PhotonSession> matches, PlatformTokenManager tokenManager);
    public delegate void TwitchCommandHandler(string caller);
}
