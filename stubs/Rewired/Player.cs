// Stand-in for Rewired's Player: actions read through the enabled maps of its controllers.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    public partial class Player
    {
        /// <summary>Time a button must be held for GetButtonLongPressDown, in seconds.</summary>
        internal const float LongPressTime = 1f;

        class InputEventRegistration
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType updateLoop;
            public int actionId;
        }

        Dictionary<int, float> _values = new Dictionary<int, float>();
        Dictionary<int, float> _previous = new Dictionary<int, float>();
        readonly Dictionary<int, float> _pressStart = new Dictionary<int, float>();
        readonly List<InputEventRegistration> _inputEvents = new List<InputEventRegistration>();
        float _previousRollTime;
        float _rollTime;

        public int id { get; internal set; }
        public bool isPlaying { get; set; }
        public ControllerHelper controllers { get; private set; }

        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        /// <summary>
        /// isPlaying is never read here, so a player that is not playing still gets input, whereas
        /// Rewired gives such a player none.
        /// </summary>
        internal void Roll(float now)
        {
            _previous = _values;
            _values = new Dictionary<int, float>();
            foreach (var map in controllers.maps.maps)
            {
                if (!map.enabled || map.controller == null) continue;
                foreach (var aem in map.elementMaps)
                {
                    Accumulate(aem.actionId, aem.Evaluate(map.controller.GetElementValueNow(aem.elementIdentifierId)));
                }
            }

            foreach (var pair in _values)
            {
                if (pair.Value != 0f && Get(_previous, pair.Key) == 0f) _pressStart[pair.Key] = now;
            }
            _previousRollTime = _rollTime;
            _rollTime = now;
        }

        void Accumulate(int actionId, float v)
        {
            if (v == 0f) return;
            float old;
            if (!_values.TryGetValue(actionId, out old) || Math.Abs(v) > Math.Abs(old)) _values[actionId] = v;
        }

        static float Get(Dictionary<int, float> d, int actionId)
        {
            float v;
            return d.TryGetValue(actionId, out v) ? v : 0f;
        }

        static int Id(string actionName)
        {
            var a = ReInput.mapping.GetAction(actionName);
            return a != null ? a.id : -1;
        }

        float Value(int actionId)
        {
            ReInput.EnsureFrame();
            return Get(_values, actionId);
        }

        float PreviousValue(int actionId)
        {
            ReInput.EnsureFrame();
            return Get(_previous, actionId);
        }

        internal bool GetButton(int actionId) { return Value(actionId) != 0f; }
        internal bool GetButtonDown(int actionId) { return Value(actionId) != 0f && PreviousValue(actionId) == 0f; }
        internal bool GetButtonUp(int actionId) { return Value(actionId) == 0f && PreviousValue(actionId) != 0f; }
        internal float GetAxis(int actionId) { return Value(actionId); }

        public bool GetButton(string actionName) { return GetButton(Id(actionName)); }
        public bool GetButtonDown(string actionName) { return GetButtonDown(Id(actionName)); }
        public float GetAxis(string actionName) { return GetAxis(Id(actionName)); }
        /// <summary>
        /// The raw value equals GetAxis here; in Rewired, GetAxis passes digital input through the
        /// input behavior's settings while the raw read does not.
        /// </summary>
        public float GetAxisRaw(string actionName) { return GetAxis(Id(actionName)); }

        /// <summary>True in the frame a held button reaches the long-press time.</summary>
        public bool GetButtonLongPressDown(string actionName)
        {
            // The hold time is fixed at LongPressTime, whereas Rewired takes it from the action's
            // input behavior.
            int actionId = Id(actionName);
            float start;
            if (!GetButton(actionId) || !_pressStart.TryGetValue(actionId, out start)) return false;
            if (_rollTime - start < LongPressTime) return false;
            return PreviousValue(actionId) == 0f || _previousRollTime - start < LongPressTime;
        }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, string actionName)
        {
            _inputEvents.Add(new InputEventRegistration { callback = callback, updateLoop = updateLoop, actionId = Id(actionName) });
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            _inputEvents.RemoveAll(r => r.callback == callback);
        }

        public void ClearInputEventDelegates()
        {
            _inputEvents.Clear();
        }

        /// <summary>Calls each input event delegate of this update loop once per frame, as Rewired's update does.</summary>
        internal void FireInputEvents(UpdateLoopType updateLoop)
        {
            var list = _inputEvents.ToArray();
            foreach (var r in list)
            {
                if (r.updateLoop != updateLoop || !_inputEvents.Contains(r)) continue;
                r.callback(new InputActionEventData(this, r.actionId));
            }
        }
    }
}
