// Stand-in for Rewired's InputMapper and ControllerPollingInfo: listens on one controller map for the next element that goes active and binds it to an action.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public struct ControllerPollingInfo
    {
        public Controller controller { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public Pole axisPole { get; internal set; }
        internal ControllerElementType elementType;
    }

    public class InputMapper
    {
        /// <summary>
        /// Rewired's enum also has other answers, such as Cancel and Add; this stub knows only
        /// Replace.
        /// </summary>
        public enum ConflictResponse
        {
            Replace = 1
        }

        public class Options
        {
            public float timeout = 5f;
            public bool allowAxes = true;
            public bool allowButtons = true;
            /// <summary>
            /// This stub never reads the two keyboard modifier options, while Rewired honours them
            /// when it polls keys.
            /// </summary>
            public bool allowKeyboardKeysWithModifiers = true;
            public bool allowKeyboardModifierKeyAsPrimary = false;
            public bool checkForConflicts = true;
            public bool checkForConflictsWithSelf = true;
            public bool ignoreMouseXAxis = true;
            public bool ignoreMouseYAxis = true;
            public bool allowButtonsOnFullAxisAssignment = true;
            public ConflictResponse defaultActionWhenConflictFound = ConflictResponse.Replace;
            public Predicate<ControllerPollingInfo> isElementAllowedCallback;
        }

        public class Context
        {
            public string actionName;
            public AxisRange actionRange = AxisRange.Full;
            public ControllerMap controllerMap;
            public ActionElementMap actionElementMapToReplace;
        }

        public class InputMappedEventData
        {
            public InputMapper inputMapper { get; internal set; }
            public ActionElementMap actionElementMap { get; internal set; }
        }

        public class StoppedEventData
        {
            public InputMapper inputMapper { get; internal set; }
        }

        public class ErrorEventData
        {
            public InputMapper inputMapper { get; internal set; }
            public string message { get; internal set; }
        }

        public Options options { get; set; } = new Options();
        Context mappingContext;
        bool isRunning;

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<ErrorEventData> ErrorEvent;

        float _startTime;
        InputAction _action;

        public bool Start(Context context)
        {
            if (isRunning) Stop();
            mappingContext = context;
            if (context == null || context.controllerMap == null || context.controllerMap.controller == null)
            {
                _Error("The mapping context has no controller map.");
                return false;
            }
            _action = ReInput.mapping.GetAction(context.actionName);
            if (_action == null)
            {
                _Error("No action " + context.actionName + ".");
                return false;
            }
            if (options == null) options = new Options();
            ReInput.EnsureFrame();
            _startTime = ReInput.Now;
            isRunning = true;
            ReInput.mappers.Add(this);
            return true;
        }

        public void Stop()
        {
            if (!isRunning) return;
            isRunning = false;
            ReInput.mappers.Remove(this);
            if (StoppedEvent != null) StoppedEvent(new StoppedEventData { inputMapper = this });
        }

        void _Error(string message)
        {
            if (ErrorEvent != null) ErrorEvent(new ErrorEventData { inputMapper = this, message = message });
        }

        /// <summary>Called once a frame while running: times out, or maps the first allowed element that went active this frame.</summary>
        internal void Poll(float now)
        {
            if (!isRunning) return;
            if (options.timeout > 0f && now - _startTime >= options.timeout)
            {
                // On timeout the stub only stops and raises StoppedEvent; Rewired also raises its
                // TimedOutEvent.
                Stop();
                return;
            }
            var controller = mappingContext.controllerMap.controller;
            var ids = new List<int>(controller.elements.Keys);
            ids.Sort();
            foreach (var elementId in ids)
            {
                var e = controller.elements[elementId];
                bool pressed = e.value > 0.5f || e.value < -0.5f;
                bool wasPressed = e.previous > 0.5f || e.previous < -0.5f;
                if (!pressed || wasPressed) continue;
                if (e.type == ControllerElementType.Button && !options.allowButtons) continue;
                if (e.type == ControllerElementType.Axis && !options.allowAxes) continue;
                if (controller.type == ControllerType.Mouse && elementId == Mouse.AxisX && options.ignoreMouseXAxis) continue;
                if (controller.type == ControllerType.Mouse && elementId == Mouse.AxisY && options.ignoreMouseYAxis) continue;
                if (mappingContext.actionRange == AxisRange.Full && e.type == ControllerElementType.Button && !options.allowButtonsOnFullAxisAssignment) continue;

                var info = new ControllerPollingInfo
                {
                    controller = controller, elementIdentifierId = e.id, elementIdentifierName = e.name, elementType = e.type,
                    axisPole = e.value < 0f ? Pole.Negative : Pole.Positive
                };
                if (options.isElementAllowedCallback != null && !options.isElementAllowedCallback(info)) continue;
                _Map(info);
                return;
            }
        }

        void _Map(ControllerPollingInfo info)
        {
            var map = mappingContext.controllerMap;
            var contribution = mappingContext.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            AxisRange range;
            if (info.elementType == ControllerElementType.Axis)
            {
                range = mappingContext.actionRange == AxisRange.Full ? AxisRange.Full : (info.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative);
            }
            else
            {
                range = AxisRange.Positive;
            }

            var target = map.ContainsElementMap(mappingContext.actionElementMapToReplace) ? mappingContext.actionElementMapToReplace : null;

            // Rewired raises ConflictFoundEvent so a handler can choose what to do; the stub has
            // no such event and deletes every clash at once.
            if (options.checkForConflicts)
            {
                var conflicts = new List<ActionElementMap>();
                foreach (var m in _MapsToCheck(map))
                {
                    foreach (var aem in m.elementMaps)
                    {
                        if (aem == target || aem.elementIdentifierId != info.elementIdentifierId) continue;
                        if (aem.elementType == ControllerElementType.Axis && range != AxisRange.Full && aem.axisRange != AxisRange.Full && aem.axisRange != range) continue;
                        conflicts.Add(aem);
                    }
                }
                // Replace is the only answer: the clashing bindings go.
                foreach (var aem in conflicts) aem.controllerMap.DeleteElementMap(aem.id);
            }

            if (target != null)
            {
                target.actionId = _action.id;
                target.elementIdentifierId = info.elementIdentifierId;
                target.elementType = info.elementType;
                target.axisRange = range;
                target.axisContribution = contribution;
            }
            else
            {
                target = map.CreateElementMap(_action.id, info.elementIdentifierId, info.elementType, range, contribution);
            }

            isRunning = false;
            ReInput.mappers.Remove(this);
            if (InputMappedEvent != null) InputMappedEvent(new InputMappedEventData { inputMapper = this, actionElementMap = target });
            if (StoppedEvent != null) StoppedEvent(new StoppedEventData { inputMapper = this });
        }

        /// <summary>The maps a new binding may clash with: the player's maps of the same category on the same controller.</summary>
        IEnumerable<ControllerMap> _MapsToCheck(ControllerMap map)
        {
            // Only this player's maps are searched; Rewired's options can also check other
            // players' maps for conflicts.
            var result = new List<ControllerMap>();
            if (options.checkForConflictsWithSelf) result.Add(map);
            if (map.player != null)
            {
                foreach (var m in map.player.controllers.maps.maps)
                {
                    if (m != map && m.controller == map.controller && m.categoryId == map.categoryId) result.Add(m);
                }
            }
            return result;
        }
    }
}
