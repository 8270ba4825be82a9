/*
 * Asset holding one spawn rule: an interaction type and tier, with a count range that defaults to
 * exactly one.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "InteractionSpawnRule", menuName = "TalviNix/Config/Interaction/InteractionSpawnRule")]
    public class InteractionSpawnRule : ScriptableObject
    {
        public InteractionType type;
        public int tier;
        public int minCount = 1;
        public int maxCount = 1;
    }
}
