/*
 * Editor-created asset holding the Knut upgrade's health, damage, speed and size multipliers.
 */
namespace TalviNix
{
    using UnityEngine;

	[CreateAssetMenu(fileName = "AbilityItemParams_KnutUpgrade", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_KnutUpgrade")]
	public class AbilityItemParams_KnutUpgrade : Gadget_AbilityItemParams
    {
        public float healthMultiplier = 2f;
        public float damageMultiplierAdditive = 1f;
        public float speedMultiplier = 0.4f;
        public float sizeMultiplier = 2f;
	}
}
