/*
 * Config asset for a resource pickup: which resource to grant and how much, one by default.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "ModifierParameters_PickupResource", menuName = "TalviNix/Config/Modifiers/ModifierParameters_PickupResource")]
    public class PickupModifierParams_Resource : ModifierParameters
    {
        public AvatarState.Resource resource;
        public int gainedValue = 1;
    }
}
