/*
 * Spawns a fly minion at the boss's target position on each trigger and tracks the living flies in
 * a set, which each fly's death callback prunes. While the set holds maxNumberOfFlies, CanBeUsed
 * is false and IsUnderUse is true, so the base Update keeps the cooldown at its maximum. With a
 * cap of 3 and 3 flies alive, no countdown happens until one fly dies.
 */
using System.Collections.Generic;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    public class BossGadgetEffect_BuzzingFly : BossGadgetEffect_Base
    {
        [Header("References")]
        public PrefabAssetReference flyActor;

        private BossGadgetParams_BuzzingFly _cfg;
        private HashSet<BuzzingFlyMinionActor> _flies = new HashSet<BuzzingFlyMinionActor>();

        public override bool CanBeUsed
        {
            get
            {
                return base.CanBeUsed && _flies.Count < _cfg.maxNumberOfFlies;
            }
        }

        public override bool IsUnderUse
        {
            get
            {
                return base.IsUnderUse || !(_flies.Count < _cfg.maxNumberOfFlies);
            }
            protected set
            {
                base.IsUnderUse = value;
            }
        }

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            _cfg = _config as BossGadgetParams_BuzzingFly;
        }

        public override void TriggerEffect()
        {
            // The base runs first, so the use count, cooldown and rage cost are applied before the
            // fly spawns.
            base.TriggerEffect();
            
            SendEffectEvent((int)GadgetActions.r_start, BoolEventData.c_False);
            BuzzingFlyMinionActor fly = GameManagers.Actors.Spawn(_bAS.Id, flyActor.GetPrefab(), _bAS.TargetPosition, transform.rotation).GetComponent<BuzzingFlyMinionActor>();
            fly.onDeath += _OnFlyDeath;
            _flies.Add(fly);
        }

        private void _OnFlyDeath(BuzzingFlyMinionActor fly)
        {
            _flies.Remove(fly);
        }

    }
}
