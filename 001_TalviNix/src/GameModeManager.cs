/*
 * Keeps one persistent manager that picks a game mode from the user's owned items, loads that
 * mode's online or local manager assets, and spawns its match manager on launch. SelectMode stores
 * the chosen asset package, spawns its room object and starts an async load whose callback stores
 * the loaded prefab. LaunchMode then waits in a coroutine for that prefab before spawning it.
 * ResetModes tears all of this down in a fixed order and clears the selection. While a mode is
 * selected, any further selection is refused with an error.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Inventory;
using TalviNix.DevCon;

namespace TalviNix {
    public class GameModeManager : MonoBehaviour {
        public static GameModeManager Instance;

        public GameModeAssets[] modes;

        public System.Action OnMatchModeLaunched;

        /// <summary>
        /// The getter returns true only when a custom mode was requested and either no mode is
        /// selected yet or the selected package allows custom modes. For example, with a request
        /// set and a selected mode whose allowCustomMode is false, it returns false.
        /// </summary>
        public bool RequestCustomMode {
            get {
                if (_reqCusMode) {
                    return _selectedMode == null ? true : _selectedMode.allowCustomMode;
                }
                return false;
            }
            set {
                _reqCusMode = value;
            }
        }

        public GameModeAssets SelectedMode { get { return _selectedMode; } }

        private void Awake() {
            // The first instance registers itself in GameManagers and survives scene loads. Any
            // later copy destroys its own GameObject.
            if (GameManagers.ModeManager == null) {
                GameManagers.ModeManager = this;
                DontDestroyOnLoad(gameObject);
            } else if (GameManagers.ModeManager != this) {
                Destroy(gameObject);
            }

            _activeRoomInstance = null;
            _selectedMode = null;
            _selectedModeInfo = null;
            _activeModePackage = null;
            _activeModeInstance = null;
            _onlineMode = false;
        }

        private void Start() {
            DevConsole.Instance.RegisterProvider(this);
        }

        /// <summary>
        /// A mode counts as available only if an owned item matches both the id and the online
        /// flag. An id owned only in the other variant returns false.
        /// </summary>
        public bool IsModeAvailable(int modeItemId, bool online) {
            var modes = GameManagers.Inventory.GetUserItems().GetItems<ItemGameMode>();
            if (modes.Count == 0) return false;

            return modes.Find((gm) => gm.info.id == modeItemId && (gm.info as GameModeInfo).online == online) != null;
        }

        public void SelectMode(int modeItemId, bool online) {
            var modes = GameManagers.Inventory.GetUserItems().GetItems<ItemGameMode>();
            var mode = modes.Find((gm) => gm.info.id == modeItemId && (gm.info as GameModeInfo).online == online);

            if (mode != null) {
                SelectMode(mode.info as GameModeInfo);
            } else {
                Debug.LogErrorFormat("[MatchModeManager] Cannot find mode item for id {0}]", modeItemId);
                return;
            }
        }

        public void SelectMode(GameModeInfo info) {
            if (info != null && info.mode != null) {
                if (_selectedMode != null) {
                    Debug.LogError("ModeManager has an active mode!");
                    return;
                }
                // The custom request is stored before _SelectMode assigns _selectedMode. At that
                // point the getter still reports the raw request.
                RequestCustomMode = info.custom;

                _SelectMode(info.mode, info.online);

				if (GameManagers.Room != null) {
					GameManagers.Room.ConfigureSlots(info.roomSlotInfos);
				}

                _selectedModeInfo = info;
            }

            // Presence is updated even when info or its mode is null, or when the selection was
            // refused above.
            GameManagers.Platform.Network.UpdateModePressence(info);
        }

        public string GetSelectedModeName() {
            if (_selectedMode != null) {
                return _modeName;
            }
            return "";
        }

        public GameModeInfo GetSelectedModeInfo() {
            return _selectedModeInfo;
        }

        /// <summary>
        /// A launch already waiting for the load makes further calls do nothing.
        /// </summary>
        public void LaunchMode() {
            if (_modeLaunching) {
                return;
            }

            StartCoroutine(_WaitForModeLoading());
        }

        public void ResetModes() {
            // Stopping all coroutines also cancels a pending launch wait before the teardown
            // starts.
            StopAllCoroutines();
            StartCoroutine(_ClearActiveMode());
        }

        public bool IsOnlineMode() {
            return _onlineMode;
        }

        private IEnumerator _ClearActiveMode() {
            if (_selectedMode != null) {
                if (_activeModeInstance) {
                    var matchMode = _activeModeInstance.GetComponent<MatchMode>();
                    if (matchMode != null) {
                        matchMode.ClearMatchEntities();
                    }

                    // Two frames pass after the entities are cleared, and one more after an online
                    // room shutdown, before the mode object is destroyed.
                    yield return new WaitForEndOfFrame();
                    yield return null;

                    if (_onlineMode && GameManagers.Room != null) {
                        GameManagers.Room.Shutdown();
                        yield return null;
                    }
                    Destroy(_activeModeInstance.gameObject);

                }

                if (_activeRoomInstance) {
                    Destroy(_activeRoomInstance);
                }

                // The asset set unloaded depends on _onlineMode, so the flag is cleared only
                // further down.
                if (_onlineMode) {
                    _selectedMode.onlineManagers.Unload();
                } else {
                    _selectedMode.localManagers.Unload();
                }

                yield return null;

                // The fields are reset only after one more frame, and presence is then cleared.
                // Until then _selectedMode is still set, so a new selection is refused.
                _activeRoomInstance = null;
                _selectedModeInfo = null;
                _activeModePackage = null;
                _activeModeInstance = null;
                _modeLaunching = false;
                _onlineMode = false;
                _selectedMode = null;

                GameManagers.Platform.Network.UpdateModePressence(null);
            }
        }

        private void _SelectMode(GameModeAssets modePackage, bool online) {
            if (_selectedMode != null) {
                Debug.LogError("ModeManager has an active mode!");
                return;
            }
            if (modePackage != null) {
                _selectedMode = modePackage;
                _modeName = _selectedMode.name;

                // The online flag picks both the room prefab and the manager set. _ClearActiveMode
                // later unloads whichever set this chose.
                if (online) {
                    _activeRoomInstance = Instantiate(_selectedMode.onlineRoom);
                    _selectedMode.onlineManagers.Load(_OnModeLoaded, null);
                    _onlineMode = true;
                } else {
                    _activeRoomInstance = Instantiate(_selectedMode.localRoom);
                    _selectedMode.localManagers.Load(_OnModeLoaded, null);
                    _onlineMode = false;
                }
            }
        }

        private void _OnModeLoaded(UnityEngine.Object obj) {
            // A null load result is ignored, which leaves _activeModePackage empty. A waiting
            // launch then keeps waiting.
            if (obj != null) {
                _activeModePackage = obj as GameObject;
            }
        }

        private IEnumerator _WaitForModeLoading() {
            _modeLaunching = true;

            // The wait ends once the prefab has loaded or no mode is selected. With no selection
            // it ends at once, and the error branch below runs.
            yield return new WaitWhile(() => _selectedMode != null && _activeModePackage == null);

            if (_activeModePackage != null) {
                // The first launch spawns the loaded prefab. Later launches reset the existing
                // MatchManager's state instead of spawning another copy.
                if (_activeModeInstance == null) {
                    var obj = Instantiate(_activeModePackage);
                    if (obj) {
                        _activeModeInstance = obj.GetComponent<MatchManager>();
                    }
                    if (_activeModeInstance == null) {
                        Debug.LogError("[MatchModeManager] Match manager not found on mode package!");
                    }
                } else {
                    _activeModeInstance.SetState(MatchManager.State.RESET);
                }

                if (OnMatchModeLaunched != null) {
                    OnMatchModeLaunched();
                }
            } else {
                Debug.LogError("[MatchModeManager] Mode asset did not load correctly!");
            }

            _modeLaunching = false;
        }

        /// <summary>
        /// This holds the loaded prefab itself. _activeModeInstance is the MatchManager on the
        /// spawned copy, and _activeRoomInstance is the spawned room object.
        /// </summary>
        private GameObject _activeModePackage;
        private GameObject _activeRoomInstance;
        private MatchManager _activeModeInstance;

        private bool _modeLaunching;
        private bool _onlineMode;

        private string _modeName;

        private bool _reqCusMode;

        private GameModeAssets _selectedMode;
        private GameModeInfo _selectedModeInfo;
    }
}
