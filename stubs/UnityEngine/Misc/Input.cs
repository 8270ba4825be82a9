// Stand-in for Unity's legacy UnityEngine.Input: no device is attached, so everything reads as untouched unless the host sets it (Hosting.HostInput).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly Dictionary<KeyCode, bool> _keys = new Dictionary<KeyCode, bool>();
        /// <summary>The frame in which a key went down.</summary>
        internal static readonly Dictionary<KeyCode, int> _keyDownFrames = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<string, bool> _buttons = new Dictionary<string, bool>();
        /// <summary>The frame in which a button went down.</summary>
        internal static readonly Dictionary<string, int> _buttonDownFrames = new Dictionary<string, int>();
        internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        internal static readonly bool[] _mouseButtons = new bool[3];
        internal static Vector3 _mousePosition;
        internal static readonly List<Touch> _touches = new List<Touch>();

        static Input()
        {
            Engine.Resetting += Reset;
        }

        internal static void Reset()
        {
            _keys.Clear();
            _keyDownFrames.Clear();
            _buttons.Clear();
            _buttonDownFrames.Clear();
            _axes.Clear();
            for (int i = 0; i < _mouseButtons.Length; i++) _mouseButtons[i] = false;
            _mousePosition = Vector3.zero;
            _touches.Clear();
        }

        public static bool GetKey(KeyCode key) => _keys.TryGetValue(key, out bool held) && held;

        /// <summary>True in the frame the key was pressed.</summary>
        public static bool GetKeyDown(KeyCode key) => _keyDownFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;

        public static bool GetButton(string buttonName) => _buttons.TryGetValue(buttonName, out bool held) && held;

        /// <summary>True in the frame the button was pressed.</summary>
        public static bool GetButtonDown(string buttonName)
            => _buttonDownFrames.TryGetValue(buttonName, out int frame) && frame == Time.frameCount;

        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static bool GetMouseButton(int button) => button >= 0 && button < _mouseButtons.Length && _mouseButtons[button];

        public static Vector3 mousePosition => _mousePosition;

        public static int touchCount => _touches.Count;

        public static Touch GetTouch(int index) => _touches[index];
    }
}
