/*
 * Boss gadget asset for heal totems, with the totem's hit points, spawn and blast damage, blast
 * heal ratio and blast timings, then the totem count limit, base heal tick rate and amount, and a
 * hit point scale curve.
 */
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "BossGadgetParams_HealTotems", menuName = "TalviNix/Config/Boss/Gadgets/BossGadgetParams_HealTotems")]
	public class BossGadgetParams_HealTotems : BossGadgetParams
	{
		[Header("Totem parameters")]
        public float hitPoints = 300f;
        public float spawnDamage = 100f;
        public float blastDamage = 100f;
        public float blastHealRatio = 0.8f;
        public float blastDelay = 4.0f;
        public float blastWarningExtraTime = 1.0f;
        public float blastDamageDuration = 3f;

        [Header("Healing parameters")]
        public int maxNumberOfTotems = 3;
        public float baseHealTickRate = 0.8f;
        public float baseHealAmmount = 80f;

        /// <summary>
        /// Unlike the other fields this curve has no initializer, so its keys come only from what
        /// the asset stores.
        /// </summary>
        public AnimationCurve hitPointsScaleCurve;
	}
}
