/*
 * Starts a Bolt client on the Photon platform to watch the session list and show match, room and
 * player totals in three UI Text fields. Awake sets the platform, Start launches the client,
 * BoltStartBegin registers the token types, and each SessionListUpdated callback rewrites the
 * three texts.
 */
using System.Collections.Generic;
using UdpKit;
using UdpKit.Platform;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class PhotonRoomInspector : Bolt.GlobalEventListener
    {
        public Text matchCount;
        public Text openRooms;
        public Text playerCount;

        void Awake()
        {
            BoltLauncher.SetUdpPlatform( new PhotonPlatform( null ) );
        }

        void Start()
        {
            BoltLauncher.StartClient( -1 );
        }

        public override void BoltStartBegin()
        {
            // Registration happens as Bolt begins starting, before any session data arrives, so
            // incoming tokens of these types can be deserialized.
            BoltNetwork.RegisterTokenClass<ServerAcceptToken>();
            BoltNetwork.RegisterTokenClass<ServerConnectToken>();
            BoltNetwork.RegisterTokenClass<RoomPlayerToken>();
            BoltNetwork.RegisterTokenClass<CharacterDescriptionToken>();
            BoltNetwork.RegisterTokenClass<CustomizationConfigToken>();
            BoltNetwork.RegisterTokenClass<PlayerSpawnProtocolToken>();
            BoltNetwork.RegisterTokenClass<ActorSpawnProtocolToken>();
            EventProtocolTokenFactory.RegisterTokens();
        }

        public override void SessionListUpdated( Map<System.Guid, UdpSession> matches )
        {
            int matchTotal = 0;
            int roomTotal = 0;
            int playerTotal = 0;

            foreach ( KeyValuePair<System.Guid, UdpSession> _it in matches )
            {
                UdpSession value = _it.Value;
                _ = value.Source;
            }

            // The three Text fields must be assigned in the inspector, because each assignment
            // here dereferences them.
            matchCount.text = matchTotal.ToString();
            openRooms.text = roomTotal.ToString();
            playerCount.text = playerTotal.ToString();
        }
    }
}
