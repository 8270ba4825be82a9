/*
 * Boss gadget asset for rolling heal totems. It sets spawning waits and intervals, totem count
 * bounds, viking count bounds and matching totem hit points, and expire time and heal amount. It
 * also holds curves for face spread and slowdown, and totem damage.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "BossGadgetParams_RollingHealTotems", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_RollingHealTotems")]
	public class BossGadgetParams_RollingHealTotems : BossGadgetParams
	{
		[Header("Spawning")]
        public float postActivationWaitTime = 2f;
        public float spawnTotemInterval = 1f;

		/// <summary>
		/// Both totem counts are limited to 4–14 in the inspector; the max defaults to the top and
		/// the min to the bottom of that range.
		/// </summary>
		[Range(4, 14)]
		public int maxTotems = 14;
		[Range(4, 14)]
        public int minTotems = 4;
        
        public int minTotemsVikingsCount = 1;
        public int maxTotemsVikingsCount = 5;

        public float totemHitPointsMaxVikings = 50;
        public float totemHitPointsMinVikings = 150;
        
        public float	totemExtraExpireTime = 1f;
        public float	totemHealAmount = 100f;
        public AnimationCurve faceSpreadCurve;

        [Header("Healing")]
        public AnimationCurve slowdownCurve;

        [Header("Damage")]
        public float totemDamage = 100f;
	}
}
