// The host's hand on the Input stand-in (not Unity API): keys, buttons, axes, mouse and touches as a player would give them.
using System.Collections.Generic;

namespace UnityEngine.Hosting
{
    public static class HostInput
    {
        /// <summary>A key pressed now reads as down in the next frame (GetKeyDown) and held until released.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            bool was = Input.GetKey(key);
            Input._keys[key] = held;
            if (held && !was) Input._keyDownFrames[key] = Time.frameCount + 1;
        }

        /// <summary>A button pressed now reads as down in the next frame (GetButtonDown) and held until released.</summary>
        public static void SetButton(string buttonName, bool held)
        {
            bool was = Input.GetButton(buttonName);
            Input._buttons[buttonName] = held;
            if (held && !was) Input._buttonDownFrames[buttonName] = Time.frameCount + 1;
        }

        public static void SetAxis(string axisName, float value) => Input._axes[axisName] = Mathf.Clamp(value, -1f, 1f);

        public static void SetMouseButton(int button, bool held) => Input._mouseButtons[button] = held;

        public static void SetMousePosition(Vector3 position) => Input._mousePosition = position;

        /// <summary>The touches on the screen now (none given: no finger down).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            Input._touches.Clear();
            if (touches != null) Input._touches.AddRange(touches);
        }

        /// <summary>Clears every input.</summary>
        public static void Release() => Input.Reset();
    }
}
