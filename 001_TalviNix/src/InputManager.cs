/*
 * Keeps a single scene-persistent object that routes player input through ReInput (Rewired) for
 * controller ownership and through Unity's legacy Input for polled button, axis and touch
 * callbacks. A startup coroutine waits for settings storage and then for ReInput before it hooks
 * joystick activity, disconnect and connect events. From then on it tracks the active controller
 * type, moves joysticks between players, the system player and single-player couch mode, and turns
 * map categories on and off for assignment, UI and gameplay. Disconnected players are listed so a
 * reconnect can restore them, or a timeout can open a manual assignment menu. Each Update polls
 * the registered listeners, queues their callbacks and runs them afterwards, then turns mouse
 * button 0 into touch and swipe events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System;

namespace TalviNix
{
    public class InputManager : MonoBehaviour
    {

		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so the most recently awakened instance wins and
		/// the value is null after that object is destroyed.
		/// </summary>
		public static InputManager Instance { get; private set; }

		[Header("Touch parameters")]
		public float maxSwipeTime = 0.3f;
		/// <summary>
		/// The swipe distance threshold is Screen.width divided by this value, for example 1920 / 6
		/// = 320 pixels.
		/// </summary>
		public float swipeThresholdDiv = 6f;

		[Header("Controller assignment")]
		public bool reAssignOnDisconnect = true;
		/// <summary>
		/// Used as the real-time wait of _ControllerDisconnectedTimeout and also passed to
		/// ControllerNotificationBox.Show.
		/// </summary>
		public float disconnectTimeout = 5.0f;

		// players with disconnected controllers
		List<Player> _disconnectedControllerPlayers = new List<Player>();
        /// <summary>
        /// Players whose joystick was lost while they were playing. AssignController(Player) and
        /// _ControllerConnected remove entries when a controller comes back, and ResetInputPlayers
        /// clears the list.
        /// </summary>
        public List<Player> DisconnectedControllerPlayers { get { return _disconnectedControllerPlayers; } }

        /// <summary>
        /// Set true by _StartManualControllerAssignment and cleared by AssignController(Player)
        /// once no disconnected players remain. While it is true, a disconnect excludes the player
        /// from auto-assignment and a connect skips automatic reassignment.
        /// </summary>
        public bool ManualControllerAssignment { get; set; }

        /// <summary>
        /// Map category names passed to SetMapsEnabled. The three game maps are the gameplay set
        /// that pause turns off and unpause turns back on.
        /// </summary>
        public const string assignmentMap = "Assignment";
        public const string uiControlMap = "GlobalUI";
        public const string playerUIMap = "PlayerUI";
        public const string gameBossMap = "GameBoss";
        public const string gameVikingMap = "GameVikings";
        public const string gameViking3RDPMap = "GameVikings3RDP";

        /// <summary>
        /// Raised in AssignController(Player) before the joystick is added to the player, and in
        /// _ControllerConnected after the player is reactivated.
        /// </summary>
        public Action<Player, Joystick> OnPlayerControllerAssigned;
        public Action<Player, Joystick> OnPlayerControllerDisconnected;

        [Header("Mouse")]
        public Texture2D cursorTexture;
        public Vector2 cursorHotspot = Vector2.zero;

		/// <summary>
		/// Changed only through the CouchSize setter, which clamps it to the devices currently
		/// present.
		/// </summary>
		private int _couchSize = 1;

		public Action<ControllerType> OnInputModeChanged;
		/// <summary>
		/// Compared in _OnInputSourceChanged so that OnInputModeChanged fires only on an actual
		/// change. It starts at the enum default, so a first type equal to that default raises no
		/// event.
		/// </summary>
		private ControllerType _lastControllerType;
        private ControllerType _currentControllerType;
        public ControllerType InputMode => _currentControllerType;

		Player _kbAndMousePlayer;

        /// <summary>
        /// Overridden controller maps keyed by map category name, one table per controller type,
        /// filled through SaveControllerMap.
        /// </summary>
        Dictionary<string, ControllerMap> _keyboardMappingTable = new Dictionary<string, ControllerMap>();
        Dictionary<string, ControllerMap> _joyMappingTable = new Dictionary<string, ControllerMap>();
        Dictionary<string, ControllerMap> _mouseMappingTable = new Dictionary<string, ControllerMap>();

        Coroutine _controllerDisconnectedTimeout;

        Player _uiControlPlayer;

        /// <summary>
        /// Lazily caches the first player that has both a keyboard and a mouse. If none exists the
        /// cache stays null and the search repeats on the next read.
        /// </summary>
        public Player KeyboardAndMousePlayer
        {
            get
            {
                if (_kbAndMousePlayer == null)
                {
                    foreach (var p in ReInput.players.GetPlayers())
                    {
                        if (p.controllers.hasKeyboard && p.controllers.hasMouse)
                        {
                            _kbAndMousePlayer = p;
                            break;
                        }
                    }
                }
                return _kbAndMousePlayer;
            }
        }

		public int CouchSize
        {
            get { return _couchSize; }
            set
            {
                bool hasKbAndMouse = ReInput.controllers.Mouse != null && ReInput.controllers.Keyboard != null;
				// Worked example: with 2 joysticks, no custom controllers and a keyboard and mouse
				// present, the range is [1, 3], so setting 5 stores 3. Without keyboard and mouse
				// the range is [0, 2].
				_couchSize = Mathf.Clamp(value, hasKbAndMouse ? 1 : 0, ReInput.controllers.joystickCount + ReInput.controllers.customControllerCount + (hasKbAndMouse ? 1 : 0));
            }
        }

		public int MaxCouchSize
        {
            get
            {
                bool hasKbAndMouse = ReInput.controllers.Mouse != null && ReInput.controllers.Keyboard != null;
                // Counts each joystick and custom controller as one seat, plus one seat for the
                // keyboard and mouse pair when both exist.
                return ReInput.controllers.joystickCount + ReInput.controllers.customControllerCount + (hasKbAndMouse ? 1 : 0);
            }
		}

		bool _requestedSinglePlayerCouch;
		/// <summary>
		/// Reads true only when requested and more than one input device exists. Setting true hands
		/// every device to player 0 at once. Setting false only clears the request flag, and
		/// _ResetSinglePlayerInput restores joysticks only while that flag is still true.
		/// </summary>
		public bool SinglePlayerCouch 
		{
			get
            {
				return _requestedSinglePlayerCouch && MaxCouchSize > 1;
			}
			set
            {
				_requestedSinglePlayerCouch = value;
				if (_requestedSinglePlayerCouch)
                {
					SetupSinglePlayerInput();
				}
			}
		}

		/// <summary>
		/// Set once ReInput is ready. After that, later settings loads no longer overwrite
		/// useXInput.
		/// </summary>
		bool _initStarted;
		void Awake()
        {
			Instance = this;
			DontDestroyOnLoad(gameObject);

			// Listener collections are created here, so listener registration depends on this
			// Awake having run.
			_keyDownListeners = new Dictionary<string, List<Action>>();
			_axisListeners = new Dictionary<string, List<Action<float>>>();
			_keyStateListeners = new Dictionary<string, List<Action<bool>>>();
			_swipeListeners = new List<Action<Vector2, Vector2>>();
			_touchListeners = new List<Action<int, TouchPhase, Vector2>>();
			_axisButtonListeners = new List<AxisButton>();
			_axisButtonStateListeners = new List<AxisButtonState>();

			if (PlatformManager.Instance != null)
            {
				// Subscribes only if PlatformManager exists when Awake runs, so a later settings
				// load is otherwise not observed here.
				PlatformManager.Instance.Storage.OnSettingsLoaded += _OnGameSettingsLoaded;
			}
		}

		void OnDestroy()
        {
			Instance = null;
		}

        void Start()
        {
			// The pause hook is attached only if GameStateManager already exists at Start.
			StartCoroutine(_InitRewired());
			if (TalviNix.Game.GameStateManager.Instance)
            {
				TalviNix.Game.GameStateManager.Instance.OnGamePaused += _OnGamePausedChanged;
			}
		}

		IEnumerator _InitRewired()
        {
			// useXInput is applied from stored settings before waiting for ReInput to become
			// ready, and event hooks are attached only after it is ready.
			yield return new WaitUntil(() => GameManagers.Platform.Storage.IsReady());
			ReInput.configuration.useXInput = PlatformManager.Instance.GameSettings.useXInput.Value;
			yield return new WaitUntil(() => ReInput.isReady);
			_initStarted = true;
			_SetCurrentControllerType(ReInput.controllers.GetLastActiveControllerType());
			// Filtered to joysticks, so keyboard and mouse activity reaches the input mode only
			// through the per-frame poll in Update and through OnApplicationFocus.
			ReInput.controllers.AddLastActiveControllerChangedDelegate(_ActiveControllerChanged, ControllerType.Joystick);
			ReInput.ControllerPreDisconnectEvent += _OnControllerPreDisconnect;
			ReInput.ControllerConnectedEvent += _ControllerConnected;
			Initialize();
		}

		// Check input mode on focus change
		void OnApplicationFocus(bool focus)
        {
			if (focus)
            {
				_SetCurrentControllerType(ReInput.controllers.GetLastActiveControllerType());
			}
		}

		void _OnGameSettingsLoaded()
        {
			if (!_initStarted)
            {
				ReInput.configuration.useXInput = PlatformManager.Instance.GameSettings.useXInput.Value;
			}
		}

		public void Initialize()
        {
            // Pushes the current controller type to the menus. It also resets the tracked swipe
            // finger to -1, the "none" value; until this runs the field initializer of 0 keeps
            // TouchPhase.Began from starting a swipe.
            _OnInputSourceChanged();

			_swipeFingerId = -1;
			_checkSwipe = false;
			_swipeStartTime = 0f;


			// Custom cursor
			Cursor.SetCursor(cursorTexture, cursorHotspot, CursorMode.Auto);
		}

		/// <summary>
		/// Returns null when the category has no override, or for controller types other than
		/// keyboard, mouse and joystick.
		/// </summary>
		public ControllerMap GetOverridenControllerMap(ControllerType controllerType, string mapName)
        {
			ControllerMap overridenMap = null;

			switch (controllerType)
            {
				case ControllerType.Keyboard:
					_keyboardMappingTable.TryGetValue(mapName, out overridenMap);
					break;
				case ControllerType.Mouse:
					_mouseMappingTable.TryGetValue(mapName, out overridenMap);
					break;
				case ControllerType.Joystick:
					_joyMappingTable.TryGetValue(mapName, out overridenMap);
					break;

            }

			return overridenMap;
        }

		/// <summary>
		/// Passing a null map removes the stored override for that category. Other controller types
		/// are ignored.
		/// </summary>
		public void SaveControllerMap(ControllerMap commonMap, ControllerType controllerType, string categoryName)
        {
            switch (controllerType)
            {
				case ControllerType.Keyboard:
					_UpdateMappingTable(_keyboardMappingTable, categoryName, commonMap);
					break;
				case ControllerType.Mouse:
					_UpdateMappingTable(_mouseMappingTable, categoryName, commonMap);
					break;
				case ControllerType.Joystick:
					_UpdateMappingTable(_joyMappingTable, categoryName, commonMap);
					break;
			}
        }

		/// <summary>
		/// The four cases: existing key with null removes it, existing key with a map replaces it,
		/// missing key with null does nothing, and missing key with a map adds it.
		/// </summary>
		void _UpdateMappingTable(Dictionary<string, ControllerMap> table, string categoryName, ControllerMap map)
        {
			if (table.ContainsKey(categoryName))
            {
				// remove if null
				if (map == null)
                {
					table.Remove(categoryName);
					return;
                }

				table[categoryName] = map;
			}
            else
            {
				// Don't add null key
				if (map != null)
                {
					table.Add(categoryName, map);
				}
			}
		}

		public void ResetInputPlayers()
        {
            // The timeout is stopped before the list is cleared, so it cannot later open the
            // assignment menu. Single-player couch is undone before each player is reset, and UI
            // control then returns to the system player.
            _StopControllerDisconnectedTimeout();
            _disconnectedControllerPlayers.Clear();

            _ResetSinglePlayerInput();

			foreach (var player in ReInput.players.Players) ResetInputPlayer(player);

			SetUIControl();
        }

		public void ResetInputPlayer(int inputPlayerId)
        {
			Player p = ReInput.players.GetPlayer(inputPlayerId);
			ResetInputPlayer(p);
		}

		/// <summary>
		/// Returns the player to the joining state: not playing, eligible for auto-assignment, and
		/// with only the assignment map of these categories enabled.
		/// </summary>
		public void ResetInputPlayer(Player p)
        {
			p.isPlaying = false;
			p.controllers.excludeFromControllerAutoAssignment = false;
			p.controllers.maps.SetMapsEnabled(false, gameBossMap);
			p.controllers.maps.SetMapsEnabled(false, gameVikingMap);
			p.controllers.maps.SetMapsEnabled(false, gameViking3RDPMap);

			p.controllers.maps.SetMapsEnabled(true, assignmentMap);
			p.controllers.maps.SetMapsEnabled(false, uiControlMap);
			p.controllers.maps.SetMapsEnabled(false, playerUIMap);
		}

		public void AssignInputPlayer(int inputPlayerId, PlayerFaction playerType)
		{
			Player p = ReInput.players.GetPlayer(inputPlayerId);

			ActivateInputPlayer(p);
		}

		// -1 for none (all players don't have control, defaults to system player)
		public void SetUIControl(int inputPlayerId = -1)
        {
			// With -1, the UI map is turned off for every player and on for the system player.
			if (inputPlayerId == -1)
            {
				foreach (var player in ReInput.players.Players)
                {
					player.controllers.maps.SetMapsEnabled(false, uiControlMap);
                }
				ReInput.players.SystemPlayer.controllers.maps.SetMapsEnabled(true, uiControlMap);
				_uiControlPlayer = null;
				return;
			}

			// For a specific id, only the system player's UI map is turned off. Other players keep
			// their UI map state, and an unknown id changes nothing.
			Player p = ReInput.players.GetPlayer(inputPlayerId);

			if (p != null)
            {
				ReInput.players.SystemPlayer.controllers.maps.SetMapsEnabled(false, uiControlMap);
				p.controllers.maps.SetMapsEnabled(true, uiControlMap);
				_uiControlPlayer = p;
			}
        }

		/// <summary>
		/// Shares a controller with the system player without removing it from its owner
		/// (removeFromOtherPlayers is false). Its UI map is enabled only while no specific player
		/// holds UI control.
		/// </summary>
		public void AssignSystemController(Controller c)
        {
			if (ReInput.players.SystemPlayer.controllers.ContainsController(c)) return;
			ReInput.players.SystemPlayer.controllers.AddController(c, false);
			if (_uiControlPlayer == null)
				ReInput.players.SystemPlayer.controllers.maps.SetMapsEnabled(true, c, uiControlMap);
        }

		/// <summary>
		/// Scans the joysticks for a button press this frame. The first pressed joystick that has
		/// no owner, or whose owner is not playing, is moved to this player with
		/// removeFromOtherPlayers true. It returns null when no such press happened, so a caller
		/// polling each frame gets a joystick on the first qualifying press.
		/// </summary>
		public Joystick AssignController(Player player)
        {
			foreach(var j in ReInput.controllers.Joysticks)
            {
				if (j.GetAnyButtonDown())
                {
					Player assignedPlayer = GetAssignedPlayer(j);

					if (assignedPlayer == null || !assignedPlayer.isPlaying)
					{
						OnPlayerControllerAssigned?.Invoke(player, j);
						player.controllers.AddController(j, true);

						AssignSystemController(j);

						// Reverses the exclusion that manual assignment applies to disconnected
						// players.
						player.controllers.excludeFromControllerAutoAssignment = false;

						ActivateInputPlayer(player);

						// Check whether we were waiting for a reassign, otherwise leave manual assignment
						_disconnectedControllerPlayers.Remove(player);
						if (_disconnectedControllerPlayers.Count == 0)
						{
							ManualControllerAssignment = false;
						}

						return j;
					}
                }
            }
			return null;
        }

		/// <summary>
		/// Only moves ownership and shares with the system player. It does not activate the player
		/// or touch the disconnected list.
		/// </summary>
		public void AssignController(Joystick j, Player player)
        {
			player.controllers.AddController(j, true);
			AssignSystemController(j);
		}

		// Adds the joystick to the first empty player
		public Player AssignJoystickToNextOpenPlayer(Joystick j)
        {
			// Walks ReInput.players.Players in order and returns null when each player already has
			// at least one joystick. The joystick is not shared with the system player here.
			foreach (var p in ReInput.players.Players)
            {
				if (p.controllers.joystickCount <= 0)
				{
					p.controllers.AddController(j, true);
					return p;
				}
            }
			return null;
        }

		public Player GetAssignedPlayer(Joystick joystick)
        {
			// Returns the first player in ReInput.players.Players that holds the joystick, or
			// null.
			foreach(var p in ReInput.players.Players)
            {
				if (p.controllers.Joysticks.Contains(joystick))
                {
					return p;
                }
            }
			return null;
        }

		public void ActivateInputPlayer(Player p)
        {
			// Turns on the player UI and gameplay maps. The assignment map is left as it is.
			p.isPlaying = true;
			p.controllers.maps.SetMapsEnabled(true, playerUIMap);
			p.controllers.maps.SetMapsEnabled(true, gameBossMap);
			p.controllers.maps.SetMapsEnabled(true, gameVikingMap);
			p.controllers.maps.SetMapsEnabled(true, gameViking3RDPMap);
		}

		public Controller GetActiveController(Player p)
        {
			// Falls back to the keyboard before the first joystick, and returns null if the player
			// has neither.
			Controller c = p.controllers.GetLastActiveController();

            if (c == null)
            {
                if (p.controllers.hasKeyboard)
                    c = p.controllers.Keyboard;
                else if (p.controllers.joystickCount > 0)
                    c = p.controllers.Joysticks[0];
            }


			return c;
        }

		/// <summary>
		/// A null controller counts as not keyboard or mouse.
		/// </summary>
		public bool IsKeyboardOrMouse(Controller c)
        {
			if (c == null) return false;

			return (c.type == ControllerType.Keyboard || c.type == ControllerType.Mouse);
		}

        public enum ControlMode
        {
            Any,
            Normal,
            ThirdPerson
        }

		/// <summary>
		/// Runs only while couch mode is requested. It strips keyboard and mouse from player 0,
		/// takes each joystick from all players, lets ReInput auto-assign it, shares it again with
		/// the system player and then clears the request.
		/// </summary>
		void _ResetSinglePlayerInput()
        {
			if (_requestedSinglePlayerCouch)
            {
				var player = ReInput.players.GetPlayer(0);
				player.controllers.hasMouse = false;
				player.controllers.hasKeyboard = false;
				foreach (var j in ReInput.controllers.Joysticks)
				{
					ReInput.controllers.RemoveJoystickFromAllPlayers(j, true);
					ReInput.controllers.AutoAssignJoystick(j);
					AssignSystemController(j);
				}
				_requestedSinglePlayerCouch = false;
			}
		}

		/// <summary>
		/// Player 0 loses its controllers first and then receives the keyboard, the mouse and every
		/// joystick, each taken from its other owners. It runs when couch mode is switched on and
		/// again on each joystick connect while couch mode is requested.
		/// </summary>
		public void SetupSinglePlayerInput()
        {
			var player = ReInput.players.GetPlayer(0);
			player.controllers.ClearAllControllers();
			player.controllers.hasKeyboard = true;
			player.controllers.hasMouse = true;
			foreach (var j in ReInput.controllers.Joysticks)
			{
				player.controllers.AddController(j, true);
				AssignSystemController(j);
			}
		}

		void _ActiveControllerChanged(Controller controller)
        {
			// Joystick activity also shares that joystick with the system player before the input
			// mode is updated.
			if (controller == null) return;

            if (controller.type == ControllerType.Joystick)
            {
				AssignSystemController(controller);
			}

			_SetCurrentControllerType(controller.type);
        }

		void _SetCurrentControllerType(ControllerType type)
        {
			_currentControllerType = type;
			_OnInputSourceChanged();
		}

		/// <summary>
		/// Only joysticks owned by a playing player are tracked. In couch mode no exclusion or
		/// timer is used. Otherwise manual assignment excludes the player, or, when
		/// reassign-on-disconnect is off, a single shared timer starts if none is running.
		/// </summary>
		void _OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
        {
			if (args.controllerType != ControllerType.Joystick) return;

			var joystick = ReInput.controllers.GetJoystick(args.controllerId);

			if (joystick != null)
            {
				var player = GetAssignedPlayer(joystick);
				if (player != null && player.isPlaying)
                {
					ControllerNotificationBox.Show(player.id, true, disconnectTimeout);
					
					_disconnectedControllerPlayers.Add(player);

					if (!_requestedSinglePlayerCouch)
					{
						if (ManualControllerAssignment)
						{
							player.controllers.excludeFromControllerAutoAssignment = true;
						}
						else if (!reAssignOnDisconnect && _controllerDisconnectedTimeout == null)
						{
							_controllerDisconnectedTimeout = StartCoroutine(_ControllerDisconnectedTimeout());
						}
					}

					OnPlayerControllerDisconnected?.Invoke(player, joystick);
                }
				// The joystick is removed from every player whether or not its owner was playing.
				ReInput.controllers.RemoveControllerFromAllPlayers(joystick, true);
			}
		}

		/// <summary>
		/// A new joystick is first shared with the system player. An owner that is not playing is
		/// sent back to the joining state, and couch mode gives player 0 every device again. Then
		/// at most one disconnected player is restored per connection.
		/// </summary>
		void _ControllerConnected(ControllerStatusChangedEventArgs args)
        {
			if (args.controllerType != ControllerType.Joystick) return;
			var joystick = ReInput.controllers.GetJoystick(args.controllerId);
			if (joystick != null)
			{
				AssignSystemController(joystick);
				Player assignTo = GetAssignedPlayer(joystick);

				if (assignTo != null && !assignTo.isPlaying)
                {
					// re-activate input map
					ResetInputPlayer(assignTo);
				}

				if (_requestedSinglePlayerCouch)
				{
					SetupSinglePlayerInput();
				}

				if (!ManualControllerAssignment && _disconnectedControllerPlayers.Count > 0)
				{
					// Assign this controller if it matches the disconnected player, or to any disconnected player in single player couch
					for (int i = 0; i < _disconnectedControllerPlayers.Count; i++)
                    {
						var player = _disconnectedControllerPlayers[i];
						// Matches the owner of this joystick, or in couch mode takes the first
						// listed player. The loop returns right after Remove, so it never
						// continues over the shortened list.
						if (assignTo == player || _requestedSinglePlayerCouch)
                        {
							ActivateInputPlayer(player);
							_disconnectedControllerPlayers.Remove(player);
                            OnPlayerControllerAssigned?.Invoke(player, joystick);
							ControllerNotificationBox.Show(player.id, false, disconnectTimeout);
							return;
                        }
                    }
				}

				// Reached only when no player was restored. After the early return above, a timer
				// still running later finds the list and opens no menu only if the list has become
				// empty.
				if (_disconnectedControllerPlayers.Count == 0) _StopControllerDisconnectedTimeout();
				
			}
		}

        void _StopControllerDisconnectedTimeout()
        {
            if (_controllerDisconnectedTimeout != null)
            {
				StopCoroutine(_controllerDisconnectedTimeout);
                _controllerDisconnectedTimeout = null;
            }
		}

		IEnumerator _ControllerDisconnectedTimeout()
        {
			// Real-time wait, so it is not slowed by a paused time scale. During LOAD or COUNTDOWN
			// it then waits for PLAY; in any other state, or without a match manager, it continues
			// at once.
			yield return new WaitForSecondsRealtime(disconnectTimeout);

			// Only start assignment on load, countdown or play. Otherwise wait till the match has these states
			if (GameManagers.Match != null)
            {
				if (
					GameManagers.Match.GetState() == MatchManager.State.LOAD
					|| GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN)
                {
					yield return new WaitUntil(() => GameManagers.Match.GetState() == MatchManager.State.PLAY);
				}
            }

			// The handle is cleared before manual assignment starts, because
			// _StartManualControllerAssignment calls _StopControllerDisconnectedTimeout, which
			// would otherwise stop this running coroutine.
			_controllerDisconnectedTimeout = null;
			if (_disconnectedControllerPlayers.Count > 0)
			{
				_StartManualControllerAssignment();
            }
		}

		void _StartManualControllerAssignment()
        {
            _StopControllerDisconnectedTimeout();
            // Every listed player is excluded from auto-assignment, so reconnecting joysticks are
            // not auto-assigned back to them while the assignment menu is shown.
            for (int i = 0; i < _disconnectedControllerPlayers.Count; i++)
            {
                _disconnectedControllerPlayers[i].controllers.excludeFromControllerAutoAssignment = true;
            }
            ManualControllerAssignment = true;

            var menu = TalviNix.UI.SimpleMenu<ControllerAssignMenu>.Show();
        }

        void _OnGamePausedChanged(bool paused)
        {
			// Pause turns the three gameplay maps off for every player in the list, and unpause
			// turns them back on one frame later.
			if (paused)
			{	
				foreach (Rewired.Player player in ReInput.players.Players)
				{
					player.controllers.maps.SetMapsEnabled(false, gameBossMap);
					player.controllers.maps.SetMapsEnabled(false, gameVikingMap);
                    player.controllers.maps.SetMapsEnabled(false, gameViking3RDPMap);
                }
			}
			else
            {
				// Slight delay to allow any traversal by GUIs
				StartCoroutine(_EnableGameplayControllerMap());
			}
		}

		IEnumerator _EnableGameplayControllerMap()
        {
			// Resumes on the next frame, so the gameplay maps come back one frame after unpause.
			yield return null;

			foreach (Rewired.Player player in ReInput.players.Players)
			{
				player.controllers.maps.SetMapsEnabled(true, gameBossMap);
				player.controllers.maps.SetMapsEnabled(true, gameVikingMap);
				player.controllers.maps.SetMapsEnabled(true, gameViking3RDPMap);
			}
		}

		void _OnInputSourceChanged()
        {
            // Custom controllers leave the menu input mode unchanged. Update calls this every
            // frame, so the menu mode is reassigned each frame.
            switch (_currentControllerType)
            {
				case ControllerType.Mouse:
					TalviNix.UI.MenuManager.CurrentInputMode = TalviNix.UI.MenuManager.InputMode.Mouse;
					break;
				case ControllerType.Keyboard:
					TalviNix.UI.MenuManager.CurrentInputMode = TalviNix.UI.MenuManager.InputMode.Keyboard;
					break;
				case ControllerType.Joystick:
					TalviNix.UI.MenuManager.CurrentInputMode = TalviNix.UI.MenuManager.InputMode.Controller;
					break;
            }

			if (_lastControllerType != _currentControllerType)
            {
				_lastControllerType = _currentControllerType;
				OnInputModeChanged?.Invoke(_currentControllerType);
			}
		}

		/// <summary>
		/// Keys are legacy Unity Input button and axis names, read through UnityEngine.Input, not
		/// ReInput actions.
		/// </summary>
		Dictionary<string, List<Action>> _keyDownListeners;
		Dictionary<string, List<Action<float>>> _axisListeners;
		Dictionary<string, List<Action<bool>>> _keyStateListeners;
		List<Action<Vector2, Vector2>> _swipeListeners;
		List<Action<int, TouchPhase, Vector2>> _touchListeners;
		List<AxisButton> _axisButtonListeners;
		/// <summary>
		/// A negative threshold fires when the axis drops below it, and a zero or positive one when
		/// the axis rises above it. The active flag makes the action fire once per crossing.
		/// </summary>
		public class AxisButton
        {
			public string axisName;
			public float threshold;
			public bool active;
			public Action action;

			public AxisButton(string name, float t, Action action)
			{
				axisName = name;
				threshold = t;
				this.action = action;
				active = false;
			}

		}
		List<AxisButtonState> _axisButtonStateListeners;
		/// <summary>
		/// Unlike AxisButton it has no latch and reports the current threshold state every frame.
		/// </summary>
		public class AxisButtonState
        {
			public string axisName;
			public float threshold;
			public Action<bool> action;

			public AxisButtonState(string name, float t, Action<bool> action)
            {
				axisName = name;
				threshold = t;
				this.action = action;
            }
        }

		public void AddListenerButtonDown(string name, Action action, float axisThreshold = 0.0f)
        {
            // A zero threshold registers a plain button-down listener. Any other value registers
            // an axis button, and removal must then also pass a nonzero value, because the axis
            // button list is matched only by name and delegate.
            if (axisThreshold == 0f)
            {
                _AddListenerToDictionary(name, action, ref _keyDownListeners);
            }
            else
            {
                AddListenerAxisButton(name, axisThreshold, action);
            }
		}

		public void RemoveListenerButtonDown(string name, Action action, float axisThrehold = 0.0f)
        {
			if (axisThrehold == 0f)
            {
				_RemoveListenerFromDictionary(name, action, ref _keyDownListeners);
            }
            else
            {
				RemoveListenerAxisButton(name, action);
            }
        }

		public void AddListenerButtonState(string name, Action<bool> action, float axisThreshold = 0f)
        {
            // A zero threshold registers a per-frame button state listener, and any other value
            // registers an axis threshold state listener.
            if(axisThreshold == 0f)
            {
                _AddListenerToDictionary(name, action, ref _keyStateListeners);
            }
            else
            {
				AddListenerAxisButtonState(name, axisThreshold, action);
            }
        }
		
		public void RemoveListenerButtonState(string name, Action<bool> action, float axisThreshold = 0f)
        {
            if(axisThreshold == 0)
            {
				_RemoveListenerFromDictionary(name, action, ref _keyStateListeners);
            }
            else
            {
				RemoveListenerAxisButtonState(name, action);
            }
        }

		public void AddListenerSwipe(Action<Vector2, Vector2> action)
		{
			// Duplicates are allowed, and the matching Remove drops only the first occurrence.
			_swipeListeners.Add(action);
		}

		public void RemoveListenerSwipe(Action<Vector2, Vector2> action)
		{
			_swipeListeners.Remove(action);
		}

		public void AddListenerTouch(Action<int, TouchPhase, Vector2> action)
        {
			_touchListeners.Add(action);
		}

		public void RemoveListenerTouch(Action<int, TouchPhase, Vector2> action)
        {
			_touchListeners.Remove(action);
        }

		public void AddListenerAxis(string name, Action<float> action)
        {
			_AddListenerToDictionary(name, action, ref _axisListeners);
		}

		public void RemoveListenerAxis(string name, Action<float> action)
		{
			_RemoveListenerFromDictionary(name, action, ref _axisListeners);
		}

		public void AddListenerAxisButton(string name, float threshold, Action action)
        {
			_axisButtonListeners.Add(new AxisButton(name, threshold, action));
        }

		public void RemoveListenerAxisButton(string name, Action action)
        {
			// Removes the first entry whose name and delegate compare equal, so the same delegate
			// instance, or one with the same method and target, must be passed.
			int idx = _axisButtonListeners.FindIndex(b => b.axisName == name && b.action == action);
			if (idx != -1)
            {
				_axisButtonListeners.RemoveAt(idx);
            }

        }

		public void AddListenerAxisButtonState(string name, float threshold, Action<bool> action)
        {
			_axisButtonStateListeners.Add(new AxisButtonState(name, threshold, action));
        }

		public void RemoveListenerAxisButtonState(string name, Action<bool> action)
        {
			int idx = _axisButtonStateListeners.FindIndex(b => b.axisName == name && b.action == action);
			if (idx != -1)
			{
				_axisButtonStateListeners.RemoveAt(idx);
			}
		}

		/// <summary>
		/// Creates the list on the first listener for a name. Adding the same delegate twice makes
		/// it fire twice.
		/// </summary>
		void _AddListenerToDictionary<T>(string name, T action, ref Dictionary<string, List<T>> listeners)
        {
			List<T> actionList = null;
			
			if (!listeners.TryGetValue(name, out actionList))
            {
				actionList = new List<T>();
				listeners.Add(name, actionList);
            }

			actionList?.Add(action);
		}

		void _RemoveListenerFromDictionary<T>(string name, T action, ref Dictionary<string, List<T>> listeners)
        {
			List<T> actionList = null;

			if(listeners.TryGetValue(name, out actionList))
            {
				actionList.Remove(action);

				// An emptied list drops its key, so Update skips dictionaries with no listeners at
				// all.
				if (actionList.Count == 0)
					listeners.Remove(name);
			}
		}

		/// <summary>
		/// Mouse button 0 is emulated as touch id 0, with mouseTouchPhase following the press
		/// through Began, Moved and Ended.
		/// </summary>
		bool mouseTouch = false;
		TouchPhase mouseTouchPhase = TouchPhase.Ended;

		float _swipeStartTime = 0.0f;
		Vector2 _swipeStartPos;

		bool _checkSwipe = false;
		int _swipeFingerId = 0;

		/// <summary>
		/// Rebuilt each frame. Callbacks run only after all listeners are read, so adding or
		/// removing listeners inside a callback does not alter the collections being enumerated.
		/// </summary>
		List<Action> _eventQueue = new List<Action>();
		void Update()
		{
			// Check for input type
			if (ReInput.isReady)
			{
				// Polled every frame because the joystick-only delegate does not report keyboard
				// or mouse activity.
				_currentControllerType = ReInput.controllers.GetLastActiveControllerType();
				_OnInputSourceChanged();
			}

			// Defer action calls until all listeners are collected, since these can lead to collection modified errors
			if (_eventQueue == null) _eventQueue = new List<Action>();

			_eventQueue.Clear();

			if (_keyDownListeners.Count > 0)
            {
				foreach (var pair in _keyDownListeners)
				{
					if (UnityEngine.Input.GetButtonDown(pair.Key))
					{
						for (int i = 0, l = pair.Value.Count; i < l; i++)
						{
							// The listener is copied per iteration so each closure keeps its own
							// listener, even if the list changes while the queue is invoked.
							Action listener = pair.Value[i];
							_eventQueue.Add(() => listener.Invoke());
						}
					}
				}
			}
			// State listeners receive the current button value every frame, not only when it
			// changes.
			if (_keyStateListeners.Count > 0)
            {
				foreach (var pair in _keyStateListeners)
				{
					for (int i = 0, l = pair.Value.Count; i < l; i++)
					{
						Action<bool> listener = pair.Value[i];
						bool buttonValue = UnityEngine.Input.GetButton(pair.Key);
						_eventQueue.Add(() => listener.Invoke(buttonValue));
					}
				}
			}
			// Axis listeners receive the current axis value every frame.
			if (_axisListeners.Count > 0)
            {
				foreach (var pair in _axisListeners)
				{
					for (int i = 0, l = pair.Value.Count; i < l; i++)
					{
						Action<float> listener = pair.Value[i];
						float axisValue = UnityEngine.Input.GetAxis(pair.Key);
						_eventQueue.Add(() => listener.Invoke(axisValue));
					}
				}
			}
			if (_axisButtonListeners.Count > 0)
            {
				// Example with threshold -0.5: at -0.7 the action is queued once and active
				// becomes true; it stays silent while the axis remains below -0.5; at -0.2 active
				// resets, and the next drop below -0.5 fires again.
				for (int i = 0, l = _axisButtonListeners.Count; i < l; i++)
                {
					AxisButton ab = _axisButtonListeners[i];
					bool stateCheck = false;
					float v = UnityEngine.Input.GetAxis(ab.axisName);
					if (ab.threshold < 0f)
                    {
						if (v < ab.threshold)
							stateCheck = true;
					}
                    else
                    {
						if (v > ab.threshold)
							stateCheck = true;
					}
					if (stateCheck)
                    {
						if (!ab.active)
                        {
							ab.active = true;
							_eventQueue.Add(() => ab.action());
						}
					}
                    else
						ab.active = false;
				}
            }

			if (_axisButtonStateListeners.Count > 0)
            {
				for (int i = 0, l = _axisButtonStateListeners.Count; i < l; i++)
				{
					AxisButtonState abs = _axisButtonStateListeners[i];
					bool isActive = false;
					float v = UnityEngine.Input.GetAxis(abs.axisName);
					if (abs.threshold < 0f)
					{
						if (v < abs.threshold)
							isActive = true;
					}
					else
					{
						if (v > abs.threshold)
							isActive = true;
					}
					// isActive is declared inside the loop, so each queued closure keeps its own
					// value.
					_eventQueue.Add(() => abs.action(isActive));
				}
            }

			// Invoke event queue
			for (int i = 0, l = _eventQueue.Count; i < l; i++)
				_eventQueue[i]();

			// Process touch listeners
			if (_touchListeners.Count > 0 || _swipeListeners.Count > 0)
			{

				// update mouse touch
				switch (mouseTouchPhase)
				{
					case TouchPhase.Ended:
						if (UnityEngine.Input.GetMouseButton(0))
						{
							mouseTouch = true;
							mouseTouchPhase = TouchPhase.Began;
						}
						break;
					case TouchPhase.Began:
						if (UnityEngine.Input.GetMouseButton(0))
						{
							mouseTouchPhase = TouchPhase.Moved;
						}
						break;
					case TouchPhase.Moved:
						if (!UnityEngine.Input.GetMouseButton(0))
						{
							mouseTouchPhase = TouchPhase.Ended;
						}
						break;
				}

				// The Ended phase is reported once, then mouseTouch is cleared so no calls follow
				// until the next press.
				if (mouseTouch)
				{
					_CheckTouch(0, mouseTouchPhase, UnityEngine.Input.mousePosition);
					if (mouseTouchPhase == TouchPhase.Ended)
					{
						mouseTouch = false;
					}
				}
			}
		}

		/// <summary>
		/// Every call goes to all touch listeners. Swipe detection follows a single finger at a
		/// time, using _swipeFingerId = -1 to mean none.
		/// </summary>
		void _CheckTouch(int id, TouchPhase phase, Vector2 position)
        {

			for(int i = 0, l = _touchListeners.Count; i < l; i++){
				_touchListeners[i](id, phase, position);
			}

			if (_swipeListeners.Count > 0)
			{
				switch (phase)
                {
					case TouchPhase.Began:
						if (_swipeFingerId == -1)
						{
							_swipeFingerId = id;
							_swipeStartPos = position;
							_swipeStartTime = Time.time;
							_checkSwipe = true;
						}
						break;
					case TouchPhase.Moved:
					case TouchPhase.Stationary:
						// A finger held for at least maxSwipeTime cancels the swipe, but the
						// finger stays tracked until it ends.
						if (id == _swipeFingerId && this._checkSwipe &&
							(Time.time - _swipeStartTime) >= maxSwipeTime)
						{
							this._checkSwipe = false;
						}
						break;
					case TouchPhase.Ended:
						if (id == _swipeFingerId)
						{
							if (this._checkSwipe)
							{
								Vector2 input = Vector2.zero;

								// Both axes use the same width-based threshold. With a
								// 1920-pixel-wide screen and a divisor of 6 it is 320: a start at
								// (100, 500) and an end at (600, 520) give dx 500, so x = 1, and
								// dy 20, so y = 0. Listeners then receive the start position and
								// (1, 0).
								input.x = (Mathf.Abs(position.x - _swipeStartPos.x) > Screen.width / swipeThresholdDiv) ? Mathf.Sign(position.x - _swipeStartPos.x) : 0;

								input.y = (Mathf.Abs(position.y - _swipeStartPos.y) > Screen.width / swipeThresholdDiv) ? Mathf.Sign(position.y - _swipeStartPos.y) : 0;

								this._checkSwipe = false;

								for (int i = 0, l = _swipeListeners.Count; i < l; i++)
									_swipeListeners[i](_swipeStartPos, input);
							}
							// The finger is released whether or not a swipe was reported, so a new
							// touch can start tracking.
							_swipeFingerId = -1;
						}
						break;
                }
            }
        }

    }
}
