/*
 * Editor-created asset setting how far ahead the turret spawns and the cooldown applied when it is
 * dismantled.
 */
namespace TalviNix
{
    using UnityEngine;

	[CreateAssetMenu(fileName = "AbilityItemParams_Turret", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Turret")]
	public class AbilityItemParams_Turret : Gadget_AbilityItemParams
    {
        public float turretSpawnDistance = 5f;
        public float dismatledOverrideCooldown = 5f;
	}
}
