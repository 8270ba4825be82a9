// Stand-in for Rewired's ReInput.PlayerHelper, ControllerHelper, MappingHelper and ConfigHelper.
using System;
using System.Collections.Generic;
using Rewired.Data;

namespace Rewired
{
    public static partial class ReInput
    {
        public class PlayerHelper
        {
            readonly List<Player> _players = new List<Player>();
            readonly List<Player> _allPlayers = new List<Player>();

            public Player SystemPlayer { get; private set; }
            public IList<Player> Players { get { return _players.AsReadOnly(); } }
            public IList<Player> AllPlayers { get { return _allPlayers.AsReadOnly(); } }
            public int playerCount { get { return _players.Count; } }
            public int allPlayerCount { get { return _allPlayers.Count; } }

            internal PlayerHelper()
            {
            }

            internal PlayerHelper(UserData data)
            {
                SystemPlayer = new Player(SystemPlayerId);
                _allPlayers.Add(SystemPlayer);
                foreach (var def in data.players)
                {
                    if (def.id == SystemPlayerId) continue;
                    var p = new Player(def.id);
                    _players.Add(p);
                    _allPlayers.Add(p);
                }
            }

            public Player GetSystemPlayer()
            {
                return SystemPlayer;
            }

            public Player GetPlayer(int playerId)
            {
                return _allPlayers.Find(p => p.id == playerId);
            }

            public IList<Player> GetPlayers(bool includeSystemPlayer = false)
            {
                return includeSystemPlayer ? AllPlayers : Players;
            }
        }

        public class ControllerHelper
        {
            readonly List<Joystick> _joysticks = new List<Joystick>();
            int _nextJoystickId;
            event ActiveControllerChangedDelegate _lastActiveChanged;
            readonly Dictionary<ActiveControllerChangedDelegate, ActiveControllerChangedDelegate> _typed = new Dictionary<ActiveControllerChangedDelegate, ActiveControllerChangedDelegate>();

            public Keyboard Keyboard { get; private set; }
            public Mouse Mouse { get; private set; }
            public IList<Joystick> Joysticks { get { return _joysticks.AsReadOnly(); } }
            public int joystickCount { get { return _joysticks.Count; } }
            /// <summary>
            /// Always 0, because this stub never creates custom controllers, while Rewired counts
            /// the custom controllers that exist at run time.
            /// </summary>
            public int customControllerCount { get { return 0; } }

            internal ControllerHelper()
            {
            }

            /// <summary>
            /// The input data is ignored. Every helper built here gets one keyboard and one mouse
            /// and starts with no joysticks, which only ConnectJoystick adds.
            /// </summary>
            internal ControllerHelper(UserData data)
            {
                Keyboard = new Keyboard();
                Mouse = new Mouse();
            }

            internal IEnumerable<Controller> All()
            {
                if (Keyboard != null) yield return Keyboard;
                if (Mouse != null) yield return Mouse;
                foreach (var j in _joysticks) yield return j;
            }

            public Joystick GetJoystick(int joystickId)
            {
                return _joysticks.Find(j => j.id == joystickId);
            }

            internal Controller GetController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return Keyboard;
                    case ControllerType.Mouse: return Mouse;
                    case ControllerType.Joystick: return GetJoystick(controllerId);
                }
                return null;
            }

            public Controller GetLastActiveController()
            {
                return LastActiveController;
            }

            /// <summary>The type of the last used controller; the keyboard until something is used.</summary>
            public ControllerType GetLastActiveControllerType()
            {
                var c = LastActiveController;
                return c != null ? c.type : ControllerType.Keyboard;
            }

            public void AddLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback)
            {
                _lastActiveChanged += callback;
            }

            public void AddLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback, ControllerType controllerType)
            {
                ActiveControllerChangedDelegate filtered = c =>
                {
                    if (c != null && c.type == controllerType) callback(c);
                };
                _typed[callback] = filtered;
                _lastActiveChanged += filtered;
            }

            public void RemoveLastActiveControllerChangedDelegate(ActiveControllerChangedDelegate callback)
            {
                ActiveControllerChangedDelegate filtered;
                if (_typed.TryGetValue(callback, out filtered))
                {
                    _lastActiveChanged -= filtered;
                    _typed.Remove(callback);
                }
                _lastActiveChanged -= callback;
            }

            internal void RaiseLastActiveChanged(Controller c)
            {
                if (_lastActiveChanged != null) _lastActiveChanged(c);
            }

            public void RemoveControllerFromAllPlayers(Controller controller, bool includeSystemPlayer = true)
            {
                foreach (var p in players.GetPlayers(includeSystemPlayer)) p.controllers.RemoveController(controller);
            }

            public void RemoveJoystickFromAllPlayers(Joystick joystick, bool includeSystemPlayer = true)
            {
                RemoveControllerFromAllPlayers(joystick, includeSystemPlayer);
            }

            /// <summary>Gives the joystick to the first player that has none and is not excluded; true if one took it.</summary>
            public bool AutoAssignJoystick(Joystick joystick)
            {
                foreach (var p in players.Players)
                {
                    if (p.controllers.ContainsController(joystick)) return true;
                }
                // Only two tests choose the player here: exclusion, and holding no joystick yet.
                // Whether the player is playing and the input manager's auto-assign settings play
                // no part, unlike in Rewired.
                foreach (var p in players.Players)
                {
                    if (p.controllers.excludeFromControllerAutoAssignment || p.controllers.joystickCount > 0) continue;
                    p.controllers.AddController(joystick, true);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Host and test hook, not Rewired API: plugs in a joystick. It is auto-assigned (to the
            /// first player without one), then the data store and ControllerConnectedEvent hear of it.
            /// </summary>
            public Joystick ConnectJoystick(Guid hardwareTypeGuid)
            {
                var j = new Joystick(_nextJoystickId++, hardwareTypeGuid);
                _joysticks.Add(j);
                AutoAssignJoystick(j);
                RaiseConnected(j);
                return j;
            }

            /// <summary>
            /// Host and test hook, not Rewired API: unplugs a joystick. ControllerPreDisconnectEvent
            /// fires while players still own it, then it leaves them and ControllerDisconnectedEvent fires.
            /// </summary>
            public void DisconnectJoystick(Joystick joystick)
            {
                if (!_joysticks.Contains(joystick)) return;
                RaisePreDisconnect(joystick);
                RemoveControllerFromAllPlayers(joystick, true);
                _joysticks.Remove(joystick);
                RaiseDisconnected(joystick);
            }
        }

        public class MappingHelper
        {
            readonly UserData _data;

            internal MappingHelper()
            {
                _data = new UserData();
            }

            internal MappingHelper(UserData data)
            {
                _data = data;
            }

            public InputAction GetAction(string actionName)
            {
                return _data.actions.Find(a => a.name == actionName);
            }

            internal InputCategory GetActionCategory(string categoryName)
            {
                return _data.actionCategories.Find(c => c.name == categoryName);
            }

            internal InputMapCategory GetMapCategory(string categoryName)
            {
                return _data.mapCategories.Find(c => c.name == categoryName);
            }

            internal InputLayout GetLayout(ControllerType controllerType, string layoutName)
            {
                return _data.GetLayout(controllerType, layoutName);
            }

            public IEnumerable<InputAction> ActionsInCategory(string categoryName)
            {
                var c = GetActionCategory(categoryName);
                if (c == null) return new List<InputAction>();
                return ActionsInCategory(c.id);
            }

            internal IEnumerable<InputAction> ActionsInCategory(int categoryId)
            {
                return _data.actions.FindAll(a => a.categoryId == categoryId);
            }
        }

        public class ConfigHelper
        {
            public bool useXInput { get; set; } = true;
        }
    }
}
