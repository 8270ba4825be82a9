// Host-facing part of the Bolt stand-in (not Bolt API): the host registers the prefab behind each prefab id.
using BoltInternal;
using UnityEngine;

namespace Bolt
{
    public static class HostPrefabs
    {
        /// <summary>BoltNetwork.Instantiate of this id copies this prefab.</summary>
        public static void Register(PrefabId id, GameObject prefab)
        {
            BoltCore.RegisterPrefab(id, prefab);
        }
    }
}
