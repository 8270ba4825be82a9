/*
 * Abstract settings shared by boss gadgets: the resource the cooldown draws on, a starting
 * cooldown, a multiplier for later cooldowns and a rage cost.
 */
namespace TalviNix 
{
    using TalviNix.CustomParameters;
    using UnityEngine;

    public abstract class BossGadgetParams : GadgetParams
    {
        [Header("Activation")]
        public AvatarState.Resource cooldownType;
        [FloatModifiableParam("BossGadgetCd", 1, 3600, 1)]
        public float initialCooldown = 20;
        public float subsequentCooldownMultiplier = 1.8f;
        public float rageCost = 20;
    }
}
