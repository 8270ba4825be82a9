// Stand-in for Rewired's ReInput: the players, controllers, mapping data and events, set up by the Rewired InputManager object; input moves one frame at a time.
using System;
using System.Collections.Generic;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        internal const int SystemPlayerId = 9999999;

        static UserData _data;
        static int _frame = -1;
        static int _eventsFrame = -1;
        static int _activeStamp;
        static Controller _lastActive;
        static bool _lastActiveChanged;
        internal static readonly List<InputMapper> mappers = new List<InputMapper>();

        public static bool isReady { get; private set; }
        public static PlayerHelper players { get; private set; } = new PlayerHelper();
        public static ControllerHelper controllers { get; private set; } = new ControllerHelper();
        public static MappingHelper mapping { get; private set; } = new MappingHelper();
        public static ConfigHelper configuration { get; private set; } = new ConfigHelper();
        public static UserDataStore userDataStore { get; private set; }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static float Now { get { return Time.unscaledTime; } }

        /// <summary>Sets Rewired up from the input data: players, keyboard and mouse, their default maps, then the data store.</summary>
        internal static void Initialize(UserData data, UserDataStore store)
        {
            Shutdown();
            _data = data;
            mapping = new MappingHelper(data);
            controllers = new ControllerHelper(data);
            players = new PlayerHelper(data);

            foreach (var def in data.players)
            {
                var p = players.GetPlayer(def.id);
                p.isPlaying = def.startPlaying;
                if (def.assignKeyboardOnStart) p.controllers.hasKeyboard = true;
                if (def.assignMouseOnStart) p.controllers.hasMouse = true;
            }

            userDataStore = store;
            isReady = true;
            if (store != null) store.InitializeStore();
        }

        internal static void Shutdown()
        {
            isReady = false;
            _data = null;
            userDataStore = null;
            mappers.Clear();
            _lastActive = null;
            _lastActiveChanged = false;
            _frame = -1;
            _eventsFrame = -1;
            players = new PlayerHelper();
            controllers = new ControllerHelper();
            mapping = new MappingHelper();
            ControllerConnectedEvent = null;
            ControllerPreDisconnectEvent = null;
            ControllerDisconnectedEvent = null;
        }

        /// <summary>The player's maps for a controller as the input data gives them.</summary>
        internal static List<ControllerMap> CreateDefaultMaps(int playerId, Controller controller)
        {
            var result = new List<ControllerMap>();
            if (_data == null) return result;
            var def = _data.players.Find(d => d.id == playerId);
            if (def == null) return result;
            foreach (var a in def.maps)
            {
                if (a.controllerType != controller.type) continue;
                var m = new ControllerMap(controller.type, a.categoryId, a.layoutId) { enabled = a.enabled };
                foreach (var b in _data.bindings)
                {
                    if (b.controllerType == controller.type && b.categoryId == a.categoryId && b.layoutId == a.layoutId)
                    {
                        m.CreateElementMap(b.actionId, b.elementIdentifierId, b.elementType, b.axisRange, b.axisContribution);
                    }
                }
                result.Add(m);
            }
            return result;
        }

        /// <summary>Moves controller and player values to the current frame, once per frame.</summary>
        internal static void EnsureFrame()
        {
            if (!isReady) return;
            int frame = Time.frameCount;
            if (frame == _frame) return;
            _frame = frame;
            float now = Now;
            foreach (var c in controllers.All())
            {
                if (c.Roll(now))
                {
                    c.lastActiveStamp = ++_activeStamp;
                    if (_lastActive != c)
                    {
                        _lastActive = c;
                        _lastActiveChanged = true;
                    }
                }
            }
            foreach (var p in players.GetPlayers(true))
            {
                p.Roll(now);
            }
        }

        /// <summary>One frame of Rewired's update: active controller changes, running input mappers, then the input event delegates.</summary>
        internal static void Tick(UpdateLoopType updateLoop)
        {
            if (!isReady) return;
            EnsureFrame();
            if (updateLoop == UpdateLoopType.Update)
            {
                if (_eventsFrame == _frame) return;
                _eventsFrame = _frame;

                foreach (var p in players.GetPlayers(true))
                {
                    var last = p.controllers.MostRecent(null);
                    if (last != p.controllers.lastActive)
                    {
                        p.controllers.lastActive = last;
                        p.controllers.RaiseLastActiveChanged();
                    }
                }
                if (_lastActiveChanged)
                {
                    _lastActiveChanged = false;
                    controllers.RaiseLastActiveChanged(_lastActive);
                }

                foreach (var m in mappers.ToArray()) m.Poll(Now);
            }
            foreach (var p in players.GetPlayers(true)) p.FireInputEvents(updateLoop);
        }

        internal static void RaiseConnected(Controller c)
        {
            var args = new ControllerStatusChangedEventArgs(c);
            if (userDataStore != null) userDataStore.ControllerConnected(args);
            if (ControllerConnectedEvent != null) ControllerConnectedEvent(args);
        }

        internal static void RaisePreDisconnect(Controller c)
        {
            if (ControllerPreDisconnectEvent != null) ControllerPreDisconnectEvent(new ControllerStatusChangedEventArgs(c));
        }

        internal static void RaiseDisconnected(Controller c)
        {
            if (_lastActive == c) _lastActive = null;
            var args = new ControllerStatusChangedEventArgs(c);
            if (userDataStore != null) userDataStore.ControllerDisconnected(args);
            if (ControllerDisconnectedEvent != null) ControllerDisconnectedEvent(args);
        }

        internal static Controller LastActiveController
        {
            get
            {
                EnsureFrame();
                return _lastActive;
            }
        }
    }
}
