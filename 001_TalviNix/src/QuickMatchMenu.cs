/*
 * Runs the quick-match screen. The player picks one of the configured mode groups. A coroutine
 * started on GameManagers.Platform.Network then starts a Photon Bolt client in the saved region
 * and scans the session list for a public host whose mode the player owns and the group allows. If
 * no join succeeds, it starts a server, tries a regional mimic host, and otherwise hosts a random
 * mode from the group. Callbacks feed the routine through shared flags and _photonSession, which
 * _OnModeLoaded joins once the mode launches. _SetMenuState keeps one panel per state visible, and
 * _AbortSearch tears a running search down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt.Utils;
using JetBrains.Annotations;
using Rewired;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.Mimics;
using TalviNix.Network;
using TalviNix.UI;
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TalviNix
{
    public class QuickMatchMenu : SimpleMenu<QuickMatchMenu>
    {
        /// <summary>
        /// Each value maps to one panel in _SetMenuState, and _AbortSearch acts only when the state
        /// is not Selection.
        /// </summary>
        public enum QuickMatchState
        {
            Selection,
            SearchingForMatch,
            MatchFound,
            Hosting
        }

        /// <summary>
        /// One quick-match button and the group of modes it searches for. Because this is a struct,
        /// _selectedOption holds its own copy of these fields, while the gameModes array itself is
        /// shared.
        /// </summary>
        [Serializable]
        public struct QuickMatchOption
        {
            public GameObject quickMatchButton;

            public GameModeInfo[] gameModes;

            /// <summary>
            /// Matches by id, so a GameModeInfo fetched from the inventory database matches a
            /// configured entry with the same id. A null list matches nothing.
            /// </summary>
            public bool CheckCompatibleMode(GameModeInfo info)
            {
                if (gameModes == null)
                {
                    return false;
                }

                for (int i = gameModes.Length - 1; i >= 0; i--)
                {
                    if (info.id == gameModes[i].id)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// True only if the user's inventory has an item for every mode in the group, and an
            /// empty group gives true. Awake uses this to show or hide the option's button.
            /// </summary>
            public bool CheckModesOwnership()
            {
                for (int i = gameModes.Length - 1; i >= 0; i--)
                {
                    if (GameManagers.Inventory.GetUserItems().GetItem(gameModes[i]) == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }


        /// <summary>
        /// All three are used with WaitForSecondsRealtime, so they count real seconds regardless of
        /// Time.timeScale.
        /// </summary>
        [Header("Parameters")]
        public float connectWaitTime = 5f;
        public float autoHostWaitTime = 1f;
        public float refreshServersWaitTime = 2f;

        [Header("References")]
        public Text regionButtonText;
        public RegionCodesConfig codesConfig;
        
        public GameObject buttonsPanel;
        public GameObject searchingForGamePanel;
        public GameObject joinSuccessPanel;
        public GameObject hostingPanel;
        public Text hostNameText;

        /// <summary>
        /// The idx passed to SelectQuickMatchMode indexes this array.
        /// </summary>
        public QuickMatchOption[] quickMatchOptions;

        /// <summary>
        /// Replaced whole by _OnMatchesListUpdate. The routine re-reads Count on each pass, so a
        /// new list takes effect in the middle of a scan.
        /// </summary>
        private List<PhotonSession> _matches = new List<PhotonSession>();
        /// <summary>
        /// Host names that were chosen but did not join within connectWaitTime. Nothing in this
        /// class clears the set, so such a host is skipped for the rest of this menu's life.
        /// </summary>
        private readonly HashSet<string> _discardedHosts = new HashSet<string>();
        private QuickMatchOption _selectedOption;        
        private QuickMatchState _menuState = QuickMatchState.Selection;
        /// <summary>
        /// Set by the list callback and cleared by the routine when it restarts its scan from the
        /// first session.
        /// </summary>
        private bool _matchesListDirty;
        /// <summary>
        /// Set by the join callback or once this player's own game exists. While true, Back is
        /// ignored and OnDestroy skips the abort.
        /// </summary>
        private bool _joinSuccess;
        private bool _joinFail;
        private Coroutine _matchFinderRoutine;
        /// <summary>
        /// The session chosen for joining. _OnModeLoaded consumes it when a mode launches.
        /// </summary>
        private PhotonSession _photonSession = null;
        
        /// <summary>
        /// Subscribes to the network and mode events, hides the buttons of groups the player does
        /// not fully own, and starts in Selection.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _RefreshRegionCodeText();
            
            PhotonConnectionManager.Instance.OnMatchesListUpdate += _OnMatchesListUpdate;
            PhotonConnectionManager.Instance.OnJoinGameSuccess += Instance_OnJoinGameSuccess;
            PhotonConnectionManager.Instance.OnJoinGameFailed += Instance_OnJoinGameFailed;
            GameManagers.ModeManager.OnMatchModeLaunched += _OnModeLoaded;

            for (int i = quickMatchOptions.Length - 1; i >= 0; i--)
            {
                quickMatchOptions[i].quickMatchButton.gameObject.SetActive(quickMatchOptions[i].CheckModesOwnership());
            }

            _SetMenuState(QuickMatchState.Selection);
        }       
        
        /// <summary>
        /// Removes every handler added in Awake. An unfinished search is aborted so the network
        /// connection and mimics do not keep running after the menu is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            PhotonConnectionManager.Instance.OnMatchesListUpdate -= _OnMatchesListUpdate;
            PhotonConnectionManager.Instance.OnJoinGameSuccess -= Instance_OnJoinGameSuccess;
            PhotonConnectionManager.Instance.OnJoinGameFailed -= Instance_OnJoinGameFailed;
            GameManagers.ModeManager.OnMatchModeLaunched -= _OnModeLoaded;
            if (!_joinSuccess)
            {
                _AbortSearch();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Only records the failure. The routine resets this flag before each candidate and decides
        /// to move on from _joinSuccess and the timeout.
        /// </summary>
        private void Instance_OnJoinGameFailed(string reason)
        {
            _joinFail = true;
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private IEnumerator QuickMatchRoutine()
        {
            _SetMenuState(QuickMatchState.SearchingForMatch);
            // Reads the saved region, so a change made through OpenRegionSettings applies to the
            // next search.
            PhotonConnectionManager.Instance.StartBoltClient(GameManagers.Platform.GameSettings.regionCode.Value);
            // Mimics are started with MimicsEnabled false. They are enabled only if the routine
            // later picks a mimic host.
            GameManagers.Mimics.MimicsEnabled = false;
            GameManagers.Mimics.StartMimics();
            _matchesListDirty = false;

            // Waits for Bolt first, then gives the session list refreshServersWaitTime to arrive
            // through _OnMatchesListUpdate before scanning.
            yield return new WaitUntil(()=>PhotonConnectionManager.Instance.IsNetworkReady());
            yield return new WaitForSecondsRealtime(refreshServersWaitTime);

            ItemGameMode itemGameMode;
            
            // A candidate must pass these checks in order: its host is not discarded, its session
            // is not private, its token carries a mode id, the user owns that mode, and the
            // selected group allows it.
            for (int j = 0; j < _matches.Count; j++)
            {
                _joinSuccess = false;
                _joinFail = false;
                // A connection lost during the scan ends the whole quick match instead of falling
                // through to hosting.
                if (!PhotonConnectionManager.Instance.IsNetworkReady())
                {
                    _AbortSearch();
                    Close();
                    yield break;
                }

                if (!_discardedHosts.Contains(_matches[j].HostName))
                {
                    if (!PhotonConnectionManager.Instance.GetTokenManager().IsPrivate(_matches[j]))
                    {
                        BSONProtocolToken photonExtendedToken =
                            BoltUtils.GetProtocolToken(_matches[j]) as BSONProtocolToken;
                        if (photonExtendedToken.HasKey(HostTokenProperties.c_HostModeId))
                        {
                            // The token's mode id is resolved to a GameModeInfo and then to the
                            // user's item. A null item means the mode is not owned, and the host
                            // is passed over.
                            int modeId = (int)photonExtendedToken.bson[HostTokenProperties.c_HostModeId];
                            GameModeInfo gameMode = GameManagers.Inventory.Database.GetItemInfo<GameModeInfo>(modeId);
                            itemGameMode = GameManagers.Inventory.GetUserItems().GetItem<ItemGameMode>(gameMode);
                            if (itemGameMode != null)
                            {
                                if (_selectedOption.CheckCompatibleMode(gameMode))
                                {
                                    // Stored so that _OnModeLoaded can join this session after the
                                    // selected mode has launched.
                                    _photonSession = _matches[j];
                                    string hostName = _matches[j].HostName;
                                    // _photonSession is set before this call, so the session is
                                    // already in place whenever OnMatchModeLaunched fires.
                                    GameManagers.ModeManager.SelectMode(gameMode);
                                    _SetMenuState(QuickMatchState.MatchFound);
                                    if (photonExtendedToken.HasKey(HostTokenProperties.c_HostName))
                                    {
                                        hostNameText.text =
                                            (string) photonExtendedToken.bson[HostTokenProperties.c_HostName];
                                    }
                                    else
                                    {
                                        hostNameText.text = string.Empty;
                                    }

                                    // Gives the join connectWaitTime real seconds. Success arrives
                                    // only through _joinSuccess, which the join callback sets.
                                    yield return new WaitForSecondsRealtime(connectWaitTime);
                                    if (_joinSuccess)
                                    {
                                        yield break;
                                    }
                                    else
                                    {
                                        // A host that timed out is never tried again. The client
                                        // is then restarted so that a fresh session list can
                                        // arrive.
                                        _discardedHosts.Add(hostName);
                                        PhotonConnectionManager.Instance.AbortJoin();
                                        // The menu state clears the mode selected for the join,
                                        // and the client starts again.
                                        GameState<GameStateMenu>.Activate();
                                        PhotonConnectionManager.Instance.StartBoltClient(GameManagers.Platform.GameSettings.regionCode.Value);
                                        yield return new WaitForSecondsRealtime(refreshServersWaitTime);
                                    }
                                }
                            }
                        }

                        // Waits one frame after each public candidate and puts the panel back to
                        // Searching after a failed attempt.
                        yield return null;
                        _SetMenuState(QuickMatchState.SearchingForMatch);
                        if (_matchesListDirty)
                        {
                            // A fresh list restarts the scan from 0 (j++ runs before the next pass).
                            j = -1;
                            _matchesListDirty = false;
                        }
                    }
                }
            }

            // Didn't find an available match, try to host one
            PhotonConnectionManager.Instance.StartBoltServer(PlatformManager.Instance.GameSettings.regionCode.Value);            
            
            // Uses the same wait-then-settle pattern as the client phase, now for the server that
            // was just started.
            yield return new WaitUntil(()=>PhotonConnectionManager.Instance.IsNetworkReady());
            yield return new WaitForSecondsRealtime(refreshServersWaitTime);
            if (!PhotonConnectionManager.Instance.IsNetworkReady())
            {
                _AbortSearch();
                Close();
                yield break;
            }
            
            // Try to load a Mimic
            Dictionary<MimicServerData, float> rMimicTable = GameManagers.Mimics.GetRegionalMimicServerTable(PhotonConnectionManager.Instance.GetCurrentRegion());
            // Entries are tried in dictionary order, and the first whose mode the user owns and
            // the group allows is used. The float value is not read in this loop.
            foreach (KeyValuePair<MimicServerData, float> mimicEntry in rMimicTable)
            {
                itemGameMode = GameManagers.Inventory.GetUserItems().GetItem<ItemGameMode>(mimicEntry.Key.ModeItem);
                if (itemGameMode!=null)
                {
                    if (_selectedOption.CheckCompatibleMode(itemGameMode.info as GameModeInfo))
                    {
                        _SetMenuState(QuickMatchState.MatchFound);
                        hostNameText.text = mimicEntry.Key.HostingName;
                        GameManagers.Mimics.MimicHostMoniker = mimicEntry.Key.HostingName;
                        // Uses the mode item, creates the game and waits until GameManagers.Match
                        // exists, then switches the mimics on with this entry's server data.
                        itemGameMode.Use(null);
                        GameManagers.Room.CreateGame();
                        yield return new WaitUntil(()=>GameManagers.Match!=null);
                        // Marked as joined so that Back and OnDestroy no longer abort the game
                        // that now exists.
                        _joinSuccess = true;
                        GameManagers.Mimics.MimicHostMoniker = mimicEntry.Key.HostingName;
                        GameManagers.Mimics.MimicsEnabled = true;
                        GameManagers.Mimics.SelectMimicServer(mimicEntry.Key);
                        GameManagers.Mimics.StartMimics();
                        yield break;
                    }
                }

                // One frame passes for each entry that is skipped.
                yield return null;
            }

            if (!PhotonConnectionManager.Instance.IsNetworkReady())
            {
                _AbortSearch();
                Close();
                yield break;
            }
            
            // Host match
            _SetMenuState(QuickMatchState.Hosting);
            // The Hosting panel stays up for autoHostWaitTime before the game is created.
            yield return new WaitForSecondsRealtime(autoHostWaitTime);

            // Random.Range with int arguments excludes the maximum, so a group of 3 modes yields
            // index 0, 1 or 2. The cast relies on the group being fully owned, as Awake required
            // before showing its button.
            itemGameMode = GameManagers.Inventory.GetUserItems().GetItem(_selectedOption.gameModes[Random.Range(0,_selectedOption.gameModes.Length)]) as ItemGameMode;
            itemGameMode.Use(null);
            GameManagers.Room.CreateGame();
            yield return new WaitUntil(()=>GameManagers.Match!=null);
            _joinSuccess = true;
        }

        /// <summary>
        /// Does nothing when no session is waiting. After joining, the session is cleared so that a
        /// later mode launch does not join it again.
        /// </summary>
        private void _OnModeLoaded()
        {
            
            if (_photonSession == null)
            {
                return;
            }
            
            PhotonConnectionManager.Instance.JoinSession(_photonSession, -1);
            _photonSession = null;
        }

        /// <summary>
        /// Swaps in the new list and marks it dirty. The routine notices this between candidates
        /// and restarts its scan.
        /// </summary>
        private void _OnMatchesListUpdate(List<PhotonSession> matches, PlatformTokenManager tokenManager)
        {
            _matches = matches;
            _matchesListDirty = true;
        }

        private void Instance_OnJoinGameSuccess(BoltConnection connection, PhotonSession photonSession)
        {
            _joinSuccess = true;
        }

        /// <summary>
        /// Each panel is active only for its own state, so exactly one of the four is shown.
        /// </summary>
        private void _SetMenuState(QuickMatchState state)
        {
            buttonsPanel.SetActive(state == QuickMatchState.Selection);
            searchingForGamePanel.SetActive(state == QuickMatchState.SearchingForMatch);
            joinSuccessPanel.SetActive(state == QuickMatchState.MatchFound);
            hostingPanel.SetActive(state == QuickMatchState.Hosting);
            _menuState = state;
        }

        /// <summary>
        /// Does nothing while already in Selection, so repeated calls from Back, OnDestroy and the
        /// routine do no extra work.
        /// </summary>
        private void _AbortSearch()
        {
            if (_menuState != QuickMatchState.Selection)
            {
                if (_matchFinderRoutine != null)
                {
                    // The routine lives on the network object, so it is stopped there.
                    GameManagers.Platform.Network.StopCoroutine(_matchFinderRoutine);
                }
                PhotonConnectionManager.Instance.Shutdown();
                GameManagers.Mimics.StopMimics();
                GameState<GameStateMenu>.Activate();
                _SetMenuState(QuickMatchState.Selection);
            }
        }

        /// <summary>
        /// Replaces any running search with a new one for option idx. An out-of-range idx throws
        /// before anything is stopped.
        /// </summary>
        public void SelectQuickMatchMode(int idx)
        {
            _selectedOption = quickMatchOptions[idx];
            if (_matchFinderRoutine != null)
            {
                GameManagers.Platform.Network.StopCoroutine(_matchFinderRoutine);
            }

            _matchFinderRoutine = GameManagers.Platform.Network.StartCoroutine(QuickMatchRoutine());
        }

        [UsedImplicitly]
        public override void OnBackPressed()
        {
            // Once a join has succeeded or this player's own game exists, Back is ignored so the
            // match is not torn down.
            if (_joinSuccess)
            {
                return;
            }
            base.OnBackPressed();
            _AbortSearch();
        }

        /// <summary>
        /// If the region is unchanged, the picker just closes. A new region is saved to storage and
        /// shown on the button before the picker closes.
        /// </summary>
        public void OpenRegionSettings()
        {
            RegionSelectMenu.Open((regionCode) =>
            {
                if (PlatformManager.Instance.GameSettings.regionCode.Value.Equals(regionCode.code))
                {
                    Menu<RegionSelectMenu>.Close();
                    return;
                }

                PlatformManager.Instance.GameSettings.regionCode.Value = regionCode.code;
                PlatformManager.Instance.Storage.SaveSettings();
                _RefreshRegionCodeText();
                Menu<RegionSelectMenu>.Close();
            });
        }

        /// <summary>
        /// Shows the code as stored, a dash and the name, or only the name when the code is empty.
        /// The name is localized when the localize flag is set and used as written otherwise.
        /// </summary>
        private void _RefreshRegionCodeText()
        {
            RegionCode currentCode = codesConfig.GetRegionCode(PlatformManager.Instance.GameSettings.regionCode.Value);
            if (!string.IsNullOrEmpty(currentCode.code))
            {
                regionButtonText.text = string.Format("{0} - {1}",currentCode.code,currentCode.localize? LocalizationManager.Instance.TryGetLocalizedText(currentCode.localizedString) : currentCode.localizedString);
            }
            else
            {
                string codeName = currentCode.localize
                    ? LocalizationManager.Instance.TryGetLocalizedText(currentCode.localizedString)
                    : currentCode.localizedString;
                regionButtonText.text = codeName;
            }
        }
    }
}
