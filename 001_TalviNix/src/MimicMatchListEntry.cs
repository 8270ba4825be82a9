/*
 * A match-list entry for a mimic server. When joined, it starts a Bolt server through Photon and
 * waits for the network, then uses the server's game-mode item to create a room and start mimics.
 * SetupMimicSesssion either fills the entry from the server data or hides and disables it. Join
 * runs the join routine on the owning menu rather than on this entry. A connect-refusal event from
 * the mimics manager stops that routine through the shared _joinRoutine handle.
 */
using System.Collections;


using TalviNix.Inventory;
using TalviNix.Mimics;
using TalviNix.Network;
using TalviNix.UI;

using UnityEngine;

namespace TalviNix
{
    public class MimicMatchListEntry : MatchListEntry
    {
        //fields
        private MimicServerData _mimicServer;

        /// <summary>
        /// Started on _menu, so it must also be stopped through _menu, as Join and the refusal
        /// handler do.
        /// </summary>
        private Coroutine _joinRoutine;

        //====================================
        //overrides
        void Awake()
        {
            _selectTarget = GetComponent<SelectTarget>();
            // Subscribed in Awake and removed only in OnDestroy, so the handler stays attached
            // while the entry is inactive.
            GameManagers.Mimics.OnMimicServerConnectRefuse += Mimics_OnDisposeMimics;
        }

        void OnDestroy()
        {
            GameManagers.Mimics.OnMimicServerConnectRefuse -= Mimics_OnDisposeMimics;
        }

        //====================================
        //interface
        public void SetupMimicSesssion(MimicServerData data)
        {
            _mimicServer = data;

            bool success = false;

            if(_mimicServer != null)
            {
                // A null server or a false result from _UpdateMatchInfo both leave success false,
                // which deselects and hides the entry, clears its session and marks it not
                // joinable.
                success = _UpdateMatchInfo(_mimicServer.ProtocolToken);
            }

            if(success == false)
            {
                if(_selectTarget)
                {
                    _selectTarget.Deselect();
                }

                gameObject.SetActive(false);

                _session = null;
                _joinable = false;
            }
        }

        override public void Join()
        {
            // A non-joinable entry only plays its room status animation.
            if(_joinable == false)
            {
                roomStatusAnim.Play();
                return;
            }

            // Stopping the previous routine first means repeated Join presses do not leave two
            // join routines running.
            if(_joinRoutine != null)
            {
                _menu.StopCoroutine(_joinRoutine);
            }

            _joinRoutine = _menu.StartCoroutine(_JoinMimicGame());
        }

        //====================================
        //event responses
        void Mimics_OnDisposeMimics()
        {
            if(_joinRoutine != null)
            {
                _menu.StopCoroutine(_joinRoutine);
            }
        }

        //====================================
        //routines
        IEnumerator _JoinMimicGame()
        {
            GameManagers.Mimics.MimicHostMoniker = _mimicServer.HostingName;

            _menu.Connecting(GameManagers.Mimics.MimicHostMoniker);
            PhotonConnectionManager.Instance.StartBoltServer(PlatformManager.Instance.GameSettings.regionCode.Value);
            // Waits with no timeout; only a refusal event or another Join stops a routine whose
            // network never becomes ready.
            yield return new WaitUntil(() => { return PhotonConnectionManager.Instance.IsNetworkReady(); });

            _menu.JoinSuccess();

            // The game-creation steps run only when the server names a mode item and the user owns
            // it; otherwise the routine ends after JoinSuccess with no game created.
            if(_mimicServer.ModeItem)
            {
                ItemGameMode modeItem = GameManagers.Inventory.GetUserItems().GetItem<ItemGameMode>(_mimicServer.ModeItem);
                if(modeItem != null)
                {
                    modeItem.Use();

                    GameManagers.Room.CreateGame();
                    // Mimic settings are applied only once GameManagers.Match exists.
                    yield return new WaitUntil(() => { return GameManagers.Match != null; });

                    GameManagers.Mimics.MimicHostMoniker = _mimicServer.HostingName;
                    GameManagers.Mimics.MimicsEnabled = true;
                    GameManagers.Mimics.SelectMimicServer(_mimicServer);
                    GameManagers.Mimics.StartMimics();
                }
            }
        }
    }
}
