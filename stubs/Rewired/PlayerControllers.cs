// Stand-in for Rewired's Player.ControllerHelper and its MapHelper: the controllers a player owns and the maps it holds for them.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public partial class Player
    {
        public class ControllerHelper
        {
            readonly Player _player;
            readonly List<Joystick> _joysticks = new List<Joystick>();
            Keyboard _keyboard;
            Mouse _mouse;
            internal Controller lastActive;

            public MapHelper maps { get; private set; }
            public bool excludeFromControllerAutoAssignment { get; set; }

            public event Action<ControllerAssignmentChangedEventArgs> ControllerAddedEvent;
            public event Action<ControllerAssignmentChangedEventArgs> ControllerRemovedEvent;
            event PlayerActiveControllerChangedDelegate _lastActiveChanged;

            internal ControllerHelper(Player player)
            {
                _player = player;
                maps = new MapHelper(player);
            }

            public bool hasKeyboard
            {
                get { return _keyboard != null; }
                set
                {
                    if (value && ReInput.controllers.Keyboard != null) AddController(ReInput.controllers.Keyboard, false);
                    else if (!value && _keyboard != null) RemoveController(_keyboard);
                }
            }

            public bool hasMouse
            {
                get { return _mouse != null; }
                set
                {
                    if (value && ReInput.controllers.Mouse != null) AddController(ReInput.controllers.Mouse, false);
                    else if (!value && _mouse != null) RemoveController(_mouse);
                }
            }

            public Keyboard Keyboard { get { return _keyboard; } }
            public Mouse Mouse { get { return _mouse; } }
            public IList<Joystick> Joysticks { get { return _joysticks.AsReadOnly(); } }
            public int joystickCount { get { return _joysticks.Count; } }

            internal IEnumerable<Controller> All()
            {
                if (_keyboard != null) yield return _keyboard;
                if (_mouse != null) yield return _mouse;
                foreach (var j in _joysticks) yield return j;
            }

            public bool ContainsController(Controller controller)
            {
                if (controller == null) return false;
                return controller == _keyboard || controller == _mouse || _joysticks.Contains(controller as Joystick);
            }

            /// <summary>Gives the player the controller with its default maps, then its saved ones; a joystick can be taken away from every other player.</summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null || ContainsController(controller)) return;
                if (removeFromOtherPlayers && controller.type == ControllerType.Joystick)
                {
                    foreach (var p in ReInput.players.GetPlayers(true))
                    {
                        if (p != _player) p.controllers.RemoveController(controller);
                    }
                }
                switch (controller.type)
                {
                    case ControllerType.Keyboard: _keyboard = (Keyboard)controller; break;
                    case ControllerType.Mouse: _mouse = (Mouse)controller; break;
                    case ControllerType.Joystick: _joysticks.Add((Joystick)controller); break;
                    default: return;
                }
                maps.LoadDefaultMaps(controller);
                // Then the user data store loads the saved maps of the controllers the players hold.
                if (ReInput.userDataStore != null) ReInput.userDataStore.Load();
                if (ControllerAddedEvent != null) ControllerAddedEvent(new ControllerAssignmentChangedEventArgs(_player));
            }

            internal bool RemoveController(Controller controller)
            {
                if (!ContainsController(controller)) return false;
                switch (controller.type)
                {
                    case ControllerType.Keyboard: _keyboard = null; break;
                    case ControllerType.Mouse: _mouse = null; break;
                    default: _joysticks.Remove((Joystick)controller); break;
                }
                maps.maps.RemoveAll(m => m.controller == controller);
                if (lastActive == controller) lastActive = null;
                if (ControllerRemovedEvent != null) ControllerRemovedEvent(new ControllerAssignmentChangedEventArgs(_player));
                return true;
            }

            public void ClearAllControllers()
            {
                foreach (var c in new List<Controller>(All())) RemoveController(c);
            }

            public Controller GetLastActiveController()
            {
                ReInput.EnsureFrame();
                return MostRecent(null);
            }

            public T GetLastActiveController<T>() where T : Controller
            {
                return GetLastActiveController() as T;
            }

            /// <summary>The player's most recently used controller of this type.</summary>
            public Controller GetLastActiveController(ControllerType controllerType)
            {
                ReInput.EnsureFrame();
                return MostRecent(controllerType);
            }

            internal Controller MostRecent(ControllerType? controllerType)
            {
                Controller last = null;
                foreach (var c in All())
                {
                    if (controllerType.HasValue && c.type != controllerType.Value) continue;
                    if (c.lastActiveStamp > 0 && (last == null || c.lastActiveStamp > last.lastActiveStamp)) last = c;
                }
                return last;
            }

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
            {
                _lastActiveChanged += callback;
            }

            public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
            {
                _lastActiveChanged -= callback;
            }

            internal void RaiseLastActiveChanged()
            {
                if (_lastActiveChanged != null) _lastActiveChanged(_player, lastActive);
            }
        }

        public class MapHelper
        {
            readonly Player _player;
            internal readonly List<ControllerMap> maps = new List<ControllerMap>();

            internal MapHelper(Player player)
            {
                _player = player;
            }

            static bool InCategory(ControllerMap m, string categoryName)
            {
                var c = ReInput.mapping.GetMapCategory(categoryName);
                return c != null && m.categoryId == c.id;
            }

            public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
            {
                var category = ReInput.mapping.GetMapCategory(categoryName);
                var layout = ReInput.mapping.GetLayout(controllerType, layoutName);
                if (category == null || layout == null) return null;
                return GetMap(controllerType, controllerId, category.id, layout.id);
            }

            internal ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
            {
                return maps.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
            }

            public ControllerMap GetMap(Controller controller, string categoryName, string layoutName)
            {
                if (controller == null) return null;
                return GetMap(controller.type, controller.id, categoryName, layoutName);
            }

            public void SetMapsEnabled(bool state, string categoryName)
            {
                foreach (var m in maps)
                {
                    if (InCategory(m, categoryName)) m.enabled = state;
                }
            }

            public void SetMapsEnabled(bool state, Controller controller, string categoryName)
            {
                foreach (var m in maps)
                {
                    if (m.controller == controller && InCategory(m, categoryName)) m.enabled = state;
                }
            }

            public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId)
            {
                foreach (var m in maps)
                {
                    if (m.controllerType == controllerType && m.categoryId == categoryId) m.enabled = state;
                }
            }

            /// <summary>Puts the map on the controller for this player, in place of its map of the same category and layout.</summary>
            public void AddMap(Controller controller, ControllerMap map)
            {
                // Maps only go on controllers the player owns.
                if (map == null || !_player.controllers.ContainsController(controller)) return;
                var old = GetMap(controller.type, controller.id, map.categoryId, map.layoutId);
                map.controller = controller;
                map.controllerId = controller.id;
                map.controllerType = controller.type;
                map.player = _player;
                if (old != null)
                {
                    // The replaced map's on/off state stays, as the player's map enabling decides it.
                    map.enabled = old.enabled;
                    maps[maps.IndexOf(old)] = map;
                }
                else
                {
                    maps.Add(map);
                }
            }

            public void AddMapFromJson(ControllerType controllerType, int controllerId, string json)
            {
                var controller = ReInput.controllers.GetController(controllerType, controllerId);
                if (controller == null) return;
                AddMap(controller, ControllerMap.FromJson(json));
            }

            public void LoadDefaultMaps(ControllerType controllerType)
            {
                foreach (var c in new List<Controller>(_player.controllers.All()))
                {
                    if (c.type == controllerType) LoadDefaultMaps(c);
                }
            }

            internal void LoadDefaultMaps(Controller controller)
            {
                maps.RemoveAll(m => m.controller == controller);
                foreach (var m in ReInput.CreateDefaultMaps(_player.id, controller)) AddMap(controller, m);
            }

            public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
            {
                foreach (var aem in ElementMapsWithAction(controller, actionId, skipDisabledMaps)) return aem;
                return null;
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps)
            {
                var result = new List<ActionElementMap>();
                foreach (var m in maps)
                {
                    if (m.controller != controller || (skipDisabledMaps && !m.enabled)) continue;
                    result.AddRange(m.ElementMapsWithAction(actionId, skipDisabledMaps));
                }
                return result;
            }
        }
    }

    public class ControllerAssignmentChangedEventArgs : EventArgs
    {
        public Player player { get; private set; }

        internal ControllerAssignmentChangedEventArgs(Player player)
        {
            this.player = player;
        }
    }
}
