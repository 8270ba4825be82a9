/*
 * Spawn area with a trigger relay, width and height; GetRandomPosition returns Vector3.zero
 * whatever its argument.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace TalviNix
{
    public class MinionSpawnArea : MonoBehaviour
    {
        public TriggerRelay triggerRelay;
        public float width;
        public float height;
        void Awake()
        {

        }

        public Vector3 GetRandomPosition(bool onNavMesh = true)
        {
            return Vector3.zero;
        }
    }
}
