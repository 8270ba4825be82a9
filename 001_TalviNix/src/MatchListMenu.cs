/*
 * Shows a paged list of network sessions next to a second list of mimic servers, and switches
 * between the list, connecting and join-failed screens. Awake builds pageSize pooled rows for each
 * list, starts a Bolt client for the saved region, starts mimics and subscribes to
 * PhotonConnectionManager events, which OnDestroy removes again. Session lists arrive through
 * UpdateMatches(matches, tokenManager), which recomputes the page count and redraws through
 * _RefreshMatchList. Mimic servers arrive through UpdateMatches(mimicServers). The two lists share
 * host-name lookups, so a mimic row is hidden when a visible session has the same host text.
 * ShowMatches, Connecting and ConnectFailed set which panels are visible and keep _joining and
 * _showingMatches in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.Mimics;
using TalviNix.Network;
using TalviNix.UI;
using TMPro;
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix {
	public class MatchListMenu : SimpleMenu<MatchListMenu> {
		/// <summary>
		/// Pairs a create-game button with the mode it hosts. OnCreateGame indexes this array by
		/// modeIndex, and OnActivate hides any button whose mode the user does not own.
		/// </summary>
		[Serializable]
		public class ModeButton {
			public GameObject button;
			public GameModeInfo modeInfo;
		}

		#region Variables
		/// <summary>
		/// pageSize below sets how many rows of each kind Awake creates and is the divisor for
		/// paging, so it must be at least 1.
		/// </summary>
		[Header("Parameters")]
		public int pageSize = 10;
		public float networkDownWaitTime = 2.0f;

		[Header("References")]
		public GameObject matchList;
		public GameObject prev;
		public GameObject next;
		public GameObject navigationRoot;
		public TMP_Text pages;
		public GameObject parentPanel;
		public GameObject hostingPanel;
		public GameObject joiningPanel;
		public GameObject lookingForServerPanel;
		public GameObject connecting;
		public GameObject hostingAnim;
		public GameObject connectFailed;
		public TextMeshProUGUI connectingHost;

		[Header("Region and Privacy")]
		public RegionCodesConfig codesConfig;
		public TMP_Text regionButtonText;
		public Image lockedImage;

		[Header("Prefabs")]
		public GameObject matchEntryPrefab;
		public GameObject matchMimicEntryPrefab;

		public Sprite privacyOnSprite;
		public Sprite privacyOffSprite;

		public ModeButton[] modeButtons;

		[HideInInspector]
		public PlatformTokenManager tokenManager;

		/// <summary>
		/// _matches is replaced by a fresh list on every session update and is never null.
		/// _mimicMatches holds the caller's list by reference and may be null.
		/// </summary>
		private List<PhotonSession> _matches = new List<PhotonSession>();
		private List<MimicServerData> _mimicMatches = new List<MimicServerData>();

		private List<MatchListEntry> _entries = new List<MatchListEntry>();
		private List<MimicMatchListEntry> _mimicEntries = new List<MimicMatchListEntry>();

		private PhotonSession _joiningSession;
		/// <summary>
		/// Holds the host texts of the sessions on the current page and is rebuilt by each
		/// _RefreshMatchList. The mimic update skips servers whose host name is in this set.
		/// </summary>
		private HashSet<string> _matchesHostNames = new HashSet<string>();
		/// <summary>
		/// Maps a mimic server's host name to the row that shows it, so _RefreshMatchList can blank
		/// that row when a session with the same host appears. On duplicate names the first row
		/// wins.
		/// </summary>
		private Dictionary<string, MimicMatchListEntry> _mimicMatchesHostNames = new Dictionary<string, MimicMatchListEntry>();
		/// <summary>
		/// Handle for the region-label coroutine, so a restart can stop the previous one first.
		/// </summary>
		private Coroutine _boltRegionUpdateRoutine;

		/// <summary>
		/// True on the connecting and failed screens. OnBackPressed uses it to choose between
		/// aborting a join and leaving the menu.
		/// </summary>
		private bool _joining;
		private bool _showingMatches = true;
		/// <summary>
		/// Zero-based page index.
		/// </summary>
		private int _currentPage;
		private int _pageCount;

		/// <summary>
		/// Set by JoinSuccess. Once it is set, OnBackPressed does nothing.
		/// </summary>
		private bool _joinSuccess;
		#endregion

		#region Installation
		protected override void Awake() {
			base.Awake();

			// Both pools go under matchList with session rows first. SetParent appends each child,
			// so session rows come before mimic rows in sibling order.
			for(int i = 0; i < pageSize; ++i) {
				GameObject entry = Instantiate(matchEntryPrefab);
				MatchListEntry matchListEntry = entry.GetComponent<MatchListEntry>();
				matchListEntry.Setup(this);
				_entries.Add(matchListEntry);
				entry.transform.SetParent(matchList.transform, false);
			}

			for(int i = 0; i < pageSize; ++i) {
				GameObject entry = Instantiate(matchMimicEntryPrefab);
				MimicMatchListEntry matchListEntry = entry.GetComponent<MimicMatchListEntry>();
				matchListEntry.Setup(this);
				_mimicEntries.Add(matchListEntry);
				entry.transform.SetParent(matchList.transform, false);
			}

			_RefreshSelectables();

			// The client starts as soon as the menu exists. The subscriptions below then route
			// session-list updates into one of the UpdateMatches overloads.
			PhotonConnectionManager.Instance.StartBoltClient(GameManagers.Platform.GameSettings.regionCode.Value);

			GameManagers.Mimics.StartMimics();

			PhotonConnectionManager.Instance.OnJoinGameFailed += _OnJoinFailed;
			PhotonConnectionManager.Instance.OnJoinGameSuccess += _OnJoinSuccess;
			PhotonConnectionManager.Instance.OnMatchesListUpdate += UpdateMatches;
		}

		#endregion

		#region Show/Load
		public override void OnActivate() {
			base.OnActivate();

			ShowMatches();

			navigationRoot.gameObject.SetActive(false);

			lockedImage.sprite = (PlayMenu.PrivateHost) ? privacyOnSprite : privacyOffSprite;

			// Stops any previous label routine so only one ever writes regionButtonText.
			if(_boltRegionUpdateRoutine != null) {
				StopCoroutine(_boltRegionUpdateRoutine);
			}

			_boltRegionUpdateRoutine = StartCoroutine(_RegionUpdateRoutine());

			// Buttons are only ever deactivated here, so a mode button hidden once stays hidden
			// for this menu instance.
			for(int i = 0; i < modeButtons.Length; i++) {
				if(GameManagers.Inventory.GetUserItems().GetItem(modeButtons[i].modeInfo) == null) {
					modeButtons[i].button.SetActive(false);
				}
			}

			if(_matches.Count == 0) {
				_RefreshSelection();
			}
		}

		public override void OnDeactivate() {
			base.OnDeactivate();
		}
		#endregion

		#region Messages
		protected override void OnDestroy() {
			base.OnDestroy();

			PhotonConnectionManager.Instance.OnJoinGameFailed -= _OnJoinFailed;
			PhotonConnectionManager.Instance.OnJoinGameSuccess -= _OnJoinSuccess;
			PhotonConnectionManager.Instance.OnMatchesListUpdate -= UpdateMatches;
		}

		/// <summary>
		/// If the config entry has a code, the label is "CODE - name". Otherwise it is the name
		/// alone, with regionCodeFound upper-cased in parentheses when it is non-empty. For
		/// example, "eu" gives "Name (EU)", and the empty string passed by _RegionUpdateRoutine
		/// gives just "Name".
		/// </summary>
		private void _RefreshRegionCodeText(string regionCodeFound = null) {
			RegionCode regionCodeDisplaySettings = codesConfig.GetRegionCode(PlatformManager.Instance.GameSettings.regionCode.Value);

			if(!string.IsNullOrEmpty(regionCodeDisplaySettings.code)) {
				regionButtonText.text = string.Format("{0} - {1}", regionCodeDisplaySettings.code, regionCodeDisplaySettings.localize ? LocalizationManager.Instance.TryGetLocalizedText(regionCodeDisplaySettings.localizedString) : regionCodeDisplaySettings.localizedString);
				return;
			}

			string regionText = (regionCodeDisplaySettings.localize) ? LocalizationManager.Instance.TryGetLocalizedText(regionCodeDisplaySettings.localizedString) : regionCodeDisplaySettings.localizedString;

			if(string.IsNullOrEmpty(regionCodeFound)) {
				regionButtonText.text = regionText;
				return;
			}

			regionButtonText.text = string.Format("{0} ({1})", regionText, regionCodeFound.ToUpper());
		}

		/// <summary>
		/// Shows the failure screen, which _WaitForMessage later swaps back to the list, and clears
		/// the success flag so back presses work again.
		/// </summary>
		private void _OnJoinFailed(string reason) {
			ConnectFailed();
			_joinSuccess = false;
		}

		private void _OnJoinSuccess(BoltConnection connection, PhotonSession session) {
			JoinSuccess();
		}
		#endregion

		#region UI Actions
		/// <summary>
		/// Neither page method checks bounds. _RefreshMatchList clamps a page past the end and
		/// hides prev/next at the edges.
		/// </summary>
		public void NextPage() {
			_currentPage++;
			_RefreshMatchList();
		}

		public void PrevPage() {
			_currentPage--;
			_RefreshMatchList();
		}

		/// <summary>
		/// While joining or failed, back cancels the mimic join and the Photon join, restarts both
		/// the mimics and the client, and clears both lists. Otherwise it shuts the network down
		/// and leaves the menu.
		/// </summary>
		public override void OnBackPressed() {
			if(_joinSuccess) {
				return;
			}

			if(_joining) {
				GameManagers.Mimics.AbortMimicServerJoin();
				UpdateMatches(null);
				GameManagers.Mimics.StartMimics();

				GameState<GameStateMenu>.Activate();

				PhotonConnectionManager.Instance.AbortJoin();
				PhotonConnectionManager.Instance.StartBoltClient(GameManagers.Platform.GameSettings.regionCode.Value);

				ShowMatches();
				_joiningSession = null;
				// Clears the session list and also sets tokenManager to null.
				UpdateMatches(null, null);
			} else {
				GameState<GameStateMenu>.Activate();
				PhotonConnectionManager.Instance.Shutdown();

				GameManagers.Mimics.StopMimics();

				base.OnBackPressed();
			}
		}

		/// <summary>
		/// modeIndex is read only inside the callback, after the network is ready. The item is
		/// consumed and the game created only when the mode is set and the user owns it.
		/// </summary>
		public void OnCreateGame(int modeIndex) {
			parentPanel.SetActive(false);
			hostingAnim.SetActive(true);

			StartCoroutine(CreateGameRoutineDelayed(() => {
				if(modeButtons[modeIndex].modeInfo) {
					ItemGameMode igm = GameManagers.Inventory.GetUserItems().GetItem<ItemGameMode>(modeButtons[modeIndex].modeInfo);
					if(igm != null) {
						igm.Use(null);
						GameManagers.Room.CreateGame();
					}
				}
			}));
		}

		/// <summary>
		/// Starts hosting in the saved region and polls readiness each frame with no timeout, so
		/// the callback runs only if the network becomes ready.
		/// </summary>
		private IEnumerator CreateGameRoutineDelayed(Action onNetworkReady) {
			PhotonConnectionManager.Instance.StartBoltServer(PlatformManager.Instance.GameSettings.regionCode.Value);

			yield return new WaitUntil(() => (PhotonConnectionManager.Instance.IsNetworkReady()));

			if(onNetworkReady != null) {
				onNetworkReady();
			}

			yield break;
		}

		/// <summary>
		/// The join is deferred: it happens in _ModeLaunced once the mode manager raises
		/// OnMatchModeLaunched after the item is used. The connecting screen is shown even when the
		/// user does not own the mode.
		/// </summary>
		public void OnConnectToSession(GameModeInfo modeInfo, PhotonSession session, string name, bool custom) {
			ItemGameMode igm = GameManagers.Inventory.GetUserItems().GetItem<ItemGameMode>(modeInfo);
			if(igm != null) {
				_joiningSession = session;
				GameManagers.ModeManager.RequestCustomMode = custom;
				GameManagers.ModeManager.OnMatchModeLaunched += _ModeLaunced;
				igm.Use(null);
			}

			Connecting(name);
		}

		/// <summary>
		/// Unsubscribes after its first call, so each launch causes at most one join.
		/// </summary>
		private void _ModeLaunced() {
			if(_joiningSession != null) {
				PhotonConnectionManager.Instance.JoinSession(_joiningSession, -1);
			}

			GameManagers.ModeManager.OnMatchModeLaunched -= _ModeLaunced;
		}

		/// <summary>
		/// Only a non-negative key is stored, and this path does not call SaveSettings.
		/// </summary>
		public void OnPrivacySettings() {
			GamePrivacyMenu.ShowAsSettings((key) => {
				if(key >= 0) {
					PlatformManager.Instance.GameSettings.hostPrivacyKey.Value = key;
				}
				GamePrivacyMenu.Hide();
			});
		}

		/// <summary>
		/// With no stored key (below 0), privacy is forced off and saved, then a key prompt opens;
		/// picking a key stores it, turns privacy on and saves. With a key, usePrivacy is flipped
		/// without saving and the lock sprite is refreshed.
		/// </summary>
		public void OnPrivacyToggle() {
			if(PlatformManager.Instance.GameSettings.hostPrivacyKey.Value < 0) {
				PlatformManager.Instance.GameSettings.usePrivacy.Value = false;
				PlatformManager.Instance.Storage.SaveSettings();

				GamePrivacyMenu.ShowAsSettings((key) => {
					if(key >= 0) {
						PlatformManager.Instance.GameSettings.hostPrivacyKey.Value = key;
						PlatformManager.Instance.GameSettings.usePrivacy.Value = true;
						PlatformManager.Instance.Storage.SaveSettings();
					}

					GamePrivacyMenu.Hide();
				});

				return;
			}

			PlatformManager.Instance.GameSettings.usePrivacy.Value = !PlatformManager.Instance.GameSettings.usePrivacy.Value;
			lockedImage.sprite = (PlayMenu.PrivateHost) ? privacyOnSprite : privacyOffSprite;
		}

		/// <summary>
		/// Choosing the current region only closes the picker. A new region is saved, the client
		/// restarts there, the label routine restarts, both lists are cleared and the mimics
		/// restart.
		/// </summary>
		public void OnOpenRegionMenu() {
			RegionSelectMenu.Open((RegionCode regionCode) => {
				if(PlatformManager.Instance.GameSettings.regionCode.Value.Equals(regionCode.code)) {
					RegionSelectMenu.Close();
					return;
				}

				PlatformManager.Instance.GameSettings.regionCode.Value = regionCode.code;
				PlatformManager.Instance.Storage.SaveSettings();

				PhotonConnectionManager.Instance.StartBoltClient(PlatformManager.Instance.GameSettings.regionCode.Value);

				if(_boltRegionUpdateRoutine != null) {
					StopCoroutine(_boltRegionUpdateRoutine);
				}

				_boltRegionUpdateRoutine = StartCoroutine(_RegionUpdateRoutine());

				// Passes the current tokenManager, so the field keeps its value while the sessions
				// are cleared.
				UpdateMatches(null, tokenManager);

				UpdateMatches(null);
				GameManagers.Mimics.StartMimics();

				RegionSelectMenu.Close();
			});
		}

		/// <summary>
		/// connecting is tested through Unity's object-to-bool conversion, which checks that the
		/// object exists, not that it is active.
		/// </summary>
		public void JoinSuccess() {
			if(connecting) {
				_joinSuccess = true;
			}
		}

		/// <summary>
		/// Leaves _joining true, so a back press during the failure message takes the abort path.
		/// </summary>
		public void ConnectFailed() {
			_joining = true;
			_showingMatches = false;

			hostingAnim.SetActive(false); ;
			hostingPanel.SetActive(false);
			joiningPanel.SetActive(false);
			connectFailed.SetActive(true);
			connecting.SetActive(false);
			lookingForServerPanel.SetActive(false);

			// After 3 real-time seconds this reactivates the menu state, waits until no mode is
			// selected, then returns to the list.
			StartCoroutine(_WaitForMessage());
		}

		public void ShowMatches() {
			_joining = false;
			_showingMatches = true;

			hostingAnim.SetActive(false); ;
			hostingPanel.SetActive(true);
			joiningPanel.SetActive(true);
			connectFailed.SetActive(false);
			connecting.SetActive(false);

			// The searching panel is not set here; _RefreshSearchingPanel decides it from both
			// lists.
			_RefreshSearchingPanel();
			_RefreshMatchList();
		}

		public void Connecting(string hostName) {
			_joining = true;
			_showingMatches = false;

			hostingAnim.SetActive(false);
			hostingPanel.SetActive(false);
			joiningPanel.SetActive(false);
			connectFailed.SetActive(false);
			lookingForServerPanel.SetActive(false);
			connecting.SetActive(true);
			connectingHost.text = hostName;
		}

		/// <summary>
		/// Copies the incoming list, then sets the page count with integer division that truncates
		/// toward zero. With pageSize 10: 0 sessions give (-1)/10+1 = 1, 10 give 1, and 11 give 2.
		/// </summary>
		public void UpdateMatches(List<PhotonSession> matches, PlatformTokenManager tokenManager) {
			this.tokenManager = tokenManager;

			if(matches == null) {
				_matches = new List<PhotonSession>();
			} else {
				_matches = new List<PhotonSession>(matches);
			}

			_pageCount = (_matches.Count - 1) / pageSize + 1;

			_RefreshMatchList();
			_RefreshSearchingPanel();
		}

		/// <summary>
		/// Shows "looking for server" only in list mode, and only when both lists are null or
		/// empty.
		/// </summary>
		private void _RefreshSearchingPanel() {
			if(!_showingMatches) {
				return;
			}

			if(_matches == null || _matches.Count == 0) {
				if(_mimicMatches == null || _mimicMatches.Count == 0) {
					lookingForServerPanel.gameObject.SetActive(true);
					return;
				}
			}

			lookingForServerPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Row i shows server i only if its host name is not on the current session page; a skipped
		/// server leaves that row blank. Servers beyond the pooled row count are not shown.
		/// </summary>
		public void UpdateMatches(List<MimicServerData> mimicServers) {
			_mimicMatches = mimicServers;
			_mimicMatchesHostNames.Clear();

			if(mimicServers == null) {
				for(int i = 0; i < _mimicEntries.Count; i++) {
					_mimicEntries[i].SetupMimicSesssion(null);
				}
				_RefreshSearchingPanel();
				return;
			}

			for(int i = 0; i < _mimicEntries.Count; i++) {
				if(i < mimicServers.Count && !_matchesHostNames.Contains(mimicServers[i].HostingName)) {
					_mimicEntries[i].SetupMimicSesssion(mimicServers[i]);

					if(!_mimicMatchesHostNames.ContainsKey(mimicServers[i].HostingName)) {
						_mimicMatchesHostNames.Add(mimicServers[i].HostingName, _mimicEntries[i]);
					}
				} else {
					_mimicEntries[i].SetupMimicSesssion(null);
				}
			}

			_RefreshSearchingPanel();
		}

		#endregion

		#region Helpers
		/// <summary>
		/// With a saved region code the label is set at once. Otherwise it shows the bare name,
		/// waits each frame until the network is ready and reports a region, then adds that region.
		/// </summary>
		private IEnumerator _RegionUpdateRoutine() {
			string cachedRegionCode = GameManagers.Platform.GameSettings.regionCode.Value;

			if(!string.IsNullOrEmpty(GameManagers.Platform.GameSettings.regionCode.Value)) {
				_RefreshRegionCodeText();
				yield break;
			}

			_RefreshRegionCodeText(string.Empty);

			do {
				yield return null;
			} while(!PhotonConnectionManager.Instance.IsNetworkReady() || string.IsNullOrEmpty(PhotonConnectionManager.Instance.GetCurrentRegion()));

			_RefreshRegionCodeText(PhotonConnectionManager.Instance.GetCurrentRegion());
		}

		private IEnumerator _WaitForMessage() {
			yield return new WaitForSecondsRealtime(3.0f);

			GameState<GameStateMenu>.Activate();

			yield return new WaitUntil(() => (GameManagers.ModeManager.SelectedMode == null));

			ShowMatches();
		}

		/// <summary>
		/// Relies on _entries holding pageSize rows. Navigation is shown only when there is more
		/// than one page.
		/// </summary>
		private void _RefreshMatchList() {

			navigationRoot.gameObject.SetActive(false);

			int i = 0;
			if(_matches.Count == 0) {
				_currentPage = 0;
			} else {
				if(_pageCount != 1) {
					navigationRoot.gameObject.SetActive(true);
					pages.text = string.Format("{0} / {1}", _currentPage + 1, _pageCount);
				}

				// Clamps a page past the end after a list shrinks, for example page 3 when only 2
				// pages remain.
				if(_currentPage >= _pageCount) {
					_currentPage = _pageCount - 1;
				}

				// Only the last page is partial. For 23 sessions on page index 2, amount = 23 -
				// 2*10 = 3.
				int amount = pageSize;
				if(_currentPage + 1 == _pageCount) {
					amount = _matches.Count - _currentPage * pageSize;
				}

				_matchesHostNames.Clear();
				for(i = 0; i < amount; ++i) {
					_entries[i].SetSession(_matches[i + _currentPage * pageSize]);
					// The host text is read back from the row after SetSession, so the row must
					// have filled it in by then.
					if(!_matchesHostNames.Contains(_entries[i].host.text)) {
						_matchesHostNames.Add(_entries[i].host.text);
					}

					MimicMatchListEntry mimicEntryFound;
					_mimicMatchesHostNames.TryGetValue(_entries[i].host.text, out mimicEntryFound);
					// A mimic row blanked here shows again only when UpdateMatches(mimicServers)
					// next runs.
					if(mimicEntryFound != null) {
						mimicEntryFound.SetupMimicSesssion(null);
					}
				}
			}

			// i is left at amount, or at 0 with no sessions, so every row after the filled ones is
			// cleared.
			for(int j = i; j < pageSize; j++) {
				_entries[j].SetSession(null);
			}

			if(_active) {
				_RefreshLastSelection();
			}

			prev.SetActive(_currentPage != 0);
			next.SetActive(_currentPage < _pageCount - 1);
		}

		#endregion
	}
}
