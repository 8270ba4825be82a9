// Host-facing part of the Bolt stand-in (not Bolt API): what Bolt tells a remote peer about an entity.
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    /// <summary>
    /// One notice a loopback client receives about an entity of the host, as Bolt carries them: the entity attached
    /// (its prefab, its attach token as read from bytes, where it stands), control of it gained or lost, its state's
    /// properties that changed (the Transform property by Position and Rotation), and its detach.
    /// </summary>
    public class EntityUpdate
    {
        public enum Kinds
        {
            Attached,
            ControlGained,
            ControlLost,
            State,
            Detached
        }

        public Kinds Kind { get; internal set; }
        public int Entity { get; internal set; }
        public string Prefab { get; internal set; }
        public IProtocolToken AttachToken { get; internal set; }
        public Vector3 Position { get; internal set; }
        public Quaternion Rotation { get; internal set; }
        /// <summary>The changed properties by name (Transform: its position).</summary>
        public Dictionary<string, object> State { get; internal set; }
    }
}
