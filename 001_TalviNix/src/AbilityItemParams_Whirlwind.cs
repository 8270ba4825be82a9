/*
 * Editor-created asset holding the whirlwind's damage radius and amount, turn rate, movement speed
 * and collision hit effect.
 */
namespace TalviNix
{
    using Utils;
    using UnityEngine;

	[CreateAssetMenu(fileName = "AbilityItemParams_Whirlwind", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Whirlwind")]
	public class AbilityItemParams_Whirlwind : Gadget_AbilityItemParams
    {
        public float radius;
        public float damage;
        public float specialTurn;
        public float speed;
        public GameFxAssetReference hit;
	}
}
