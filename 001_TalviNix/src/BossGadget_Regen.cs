/*
 * Client side of the regen gadget, which is usable only while the boss is below full health.
 * r_start and r_stop show and hide the activation visual, using the same once-until-stopped guard
 * as the dispel gadget. r_refresh shows a heal number over the boss.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_Regen : BossGadget_Base
    {
        private int _fxId;
        private bool _effectPlayed = false;

        public override bool CanBeUsed
        {
            get
            {
                return base.CanBeUsed && _avatar.AvatarState.HitPoints < _avatar.AvatarState.MaxHitPoints;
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
                    // Only the local player sees the heal numbers.
                    if (!_avatar.IsLocalPlayer)
                        break;

                    // Heal numbers reuse the damage-number effect, with the Heal damage type and
                    // the boss as target.
                    GameFxManager.PlayFxData fxData = new GameFxManager.PlayFxData(_avatar.AvatarState.Id, null, null, new GameFxManager.DamageFxData());
                    fxData.dmgData.dmgType = (int)DamageType.Heal;
                    // The payload must be IntEventData; its value is shown as the healed amount.
                    fxData.dmgData.damage = ((IntEventData)data).value;
                    fxData.targetId = (int)_avatar.AvatarState.Id.Value;
                    GameManagers.Fx.Play(FxTarget.Local, (int)GameManagers.Fx.damageNumbers, fxData, out _);
                    break;
                case (int)BossGadgetEffect_Base.GadgetActions.r_start:
                    if (_effectPlayed)
                        break;

                    _effectPlayed = true;
                    GameManagers.Fx.Stop(FxTarget.Local, _fxId);
                    // When centerFxTransform is null, the visual attaches to this transform
                    // instead.
                    GameManagers.Fx.Play(FxTarget.Local, (int)((BossGadgetParams_Regen)_config).activation, GameFxManager.PlayFxData.c_Null, out _fxId, ((BossGeometry)_avatar.Geometry).centerFxTransform ?? transform);
                    break;
                case (int)BossGadgetEffect_Base.GadgetActions.r_stop:
                    _effectPlayed = false;
                    GameManagers.Fx.Stop(FxTarget.Local, _fxId);
                    break;
            }
        }
    }
}
