/*
 * Runs a Bolt session over the Photon UDP platform from an on-screen GUI. Awake installs the
 * platform, the Server and Client buttons restart Bolt in the chosen role through a coroutine, and
 * the Bolt callbacks log progress. Once a server has started, it publishes its session under the
 * device's unique identifier. Awake must run before any launch.
 */
using System.Collections;
using System.Collections.Generic;
using UdpKit;
using UdpKit.Platform;
using UdpKit.Platform.Photon;
using UnityEngine;

namespace TalviNix
{
    public class PhotonNetworkManager : Bolt.GlobalEventListener
    {
        void Awake()
        {
            // The region is set on the platform before the launcher receives it.
            PhotonPlatform platform = new PhotonPlatform( null );
            platform.PhotonConfig.Region = PhotonRegion.GetRegion( PhotonRegion.Regions.US_WEST );
            BoltLauncher.SetUdpPlatform( platform );
        }

        void OnDestroy()
        {
            // Shuts down only while Bolt is running, so destroying the object while idle makes no
            // shutdown call.
            if ( BoltNetwork.IsRunning )
            {
                BoltLauncher.Shutdown();
            }
        }

        public void StartServer()
        {
            BoltLauncher.StartServer( -1 );
            Debug.Log( "BOLT Start server..." );
        }

        public void StartClient()
        {
            BoltLauncher.StartClient( -1 );
            Debug.Log( "BOLT Start client..." );
        }

        public void Stop()
        {
            BoltLauncher.Shutdown();
        }

        public override void BoltStartBegin()
        {
            base.BoltStartBegin();
            Debug.Log( "BoltStartBegin..." );
        }

        public override void BoltStartDone()
        {
            // Returns early unless Bolt is actually running, so nothing is registered for a start
            // that did not come up.
            if ( BoltNetwork.IsRunning == false ) { return; }
            Debug.Log( "BOLT Start done..." );
            if ( BoltNetwork.IsServer )
            {
                Debug.Log( "BOLT Registering room..." );
                // The session is named after this device's unique identifier and carries no token.
                BoltNetwork.SetServerInfo( SystemInfo.deviceUniqueIdentifier, null );
            }
        }

        public override void BoltShutdownBegin( Bolt.AddCallback registerDoneCallback )
        {
            base.BoltShutdownBegin( registerDoneCallback );
            Debug.Log( "BoltShutdownBegin..." );
        }

        public override void SessionListUpdated( Map<System.Guid, UdpSession> sessionList )
        {
            base.SessionListUpdated( sessionList );
            Debug.Log( "SessionListUpdated..." );
        }

        void OnGUI()
        {
            if ( GUILayout.Button( "Server", GUILayout.Width( 200 ), GUILayout.Height( 60 ) ) )
            {
                _RestartBolt( true );
            }
            if ( GUILayout.Button( "Client", GUILayout.Width( 200 ), GUILayout.Height( 60 ) ) )
            {
                _RestartBolt( false );
            }
        }

        void _RestartBolt( bool server )
        {
            // Cancelling pending coroutines means a second click while a restart is waiting
            // replaces it, so only the latest role is started.
            StopAllCoroutines();
            StartCoroutine( _WaitRestartBolt( server ) );
        }

        IEnumerator _WaitRestartBolt( bool server )
        {
            Debug.Log( "BOLT Restart" );
            if ( BoltNetwork.IsRunning ) { BoltNetwork.ShutdownImmediate(); }
            // Checks each frame until Bolt reports it has stopped, so the new start never overlaps
            // the old session.
            yield return new WaitWhile( delegate () { return BoltNetwork.IsRunning; } );
            if ( server ) { StartServer(); }
            else { StartClient(); }
        }
    }
}
