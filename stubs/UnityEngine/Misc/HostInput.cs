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
    }
}
