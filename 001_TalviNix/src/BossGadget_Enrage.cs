/*
 * Enrage gadget that is usable only when the base checks pass, the boss is not already raging and
 * its rage is below the maximum. When the effect reports r_start, it plays the activation visual
 * on this client at the gadget's transform.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_Enrage : BossGadget_Base
    {
        private int _fxId;

        public override bool CanBeUsed
        {
            get
            {
                return base.CanBeUsed && !_avatar.AvatarState.IsRaging && _avatar.AvatarState.RagePoints < _avatar.AvatarState.maxRagePoints;
            }
            protected set
            {
                base.CanBeUsed = value;
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);
            if (effectEvent == (int)BossGadgetEffect_Base.GadgetActions.r_start)
            {
                GameManagers.Fx.Play(FxTarget.Local, (int)((BossGadgetParams_Enrage)_config).activation, GameFxManager.PlayFxData.c_Null, out _fxId, transform);
            }
        }
    }
}
