/*
 * Settings asset for the UFO teleporter, holding the delay in seconds before each pad activates.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "UfoTeleporterParameters", menuName = "TalviNix/Config/Hazards/UfoTeleporter")]
    public class UfoTeleporterParameters : HazardParameters
    {
        [Header("Ufo Teleporter")]
        public float activateDelay = 5f;
    }
}
