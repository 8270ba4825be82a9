/*
 * Plays the dispel visual on this client in response to the effect's events. r_start plays it once
 * until r_stop, so a repeated r_start from a resync does not restart it. r_refresh always restarts
 * it, and r_stop stops it and clears the flag. Each Play is preceded by a Stop, so _fxId tracks a
 * single instance, attached to the boss's centerFxTransform or, when that is null, to this
 * transform.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_Dispel : BossGadget_Base
    {
        private int _fxId;
        private bool _effectPlayed = false;

        public override bool CanBeUsed
        {
            get
            {
                return base.CanBeUsed;
            }
            protected set
            {
                base.CanBeUsed = value;
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);
            switch (effectEvent)
            {
                case (int)BossGadgetEffect_Base.GadgetActions.r_refresh:
                    _effectPlayed = true;
                    GameManagers.Fx.Stop(FxTarget.Local, _fxId);
                    GameManagers.Fx.Play(FxTarget.Local, (int)((BossGadgetParams_Dispel)_config).effect, GameFxManager.PlayFxData.c_Null, out _fxId, ((BossGeometry)_avatar.Geometry).centerFxTransform ?? transform);
                    break;
                case (int)BossGadgetEffect_Base.GadgetActions.r_start:
                    if (_effectPlayed)
                        break;

                    _effectPlayed = true;
                    GameManagers.Fx.Stop(FxTarget.Local, _fxId);
                    GameManagers.Fx.Play(FxTarget.Local, (int)((BossGadgetParams_Dispel)_config).effect, GameFxManager.PlayFxData.c_Null, out _fxId, ((BossGeometry)_avatar.Geometry).centerFxTransform ?? transform);
                    break;
                case (int)BossGadgetEffect_Base.GadgetActions.r_stop:
                    _effectPlayed = false;
                    GameManagers.Fx.Stop(FxTarget.Local, _fxId);
                    break;
            }
        }
    }
}
