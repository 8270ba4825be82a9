/*
 * Drives the berserker modifier's visuals. On begin and on refresh it plays an aura on the aura
 * transform, sized from the configured radius. Each run it restores that transform's starting
 * rotation. It rescales the aura as charge counts arrive, and plays a separate blast effect on
 * request. Both requests come from the modifier through OnDataReceived, and each carries its
 * number in the damage field.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
    public class HeroModifierEffect_Berserker : ModifierEffect
    {
        public GameFxAssetReference effect;
        public GameFxAssetReference effectAura;
        public Transform auraFxTransform;
    
        private HeroModifierParams_Berserker _config;
        private int fxId;

        /// <summary>
        /// A single data object is reused for every blast. Its three slots are overwritten with
        /// position, forward and scale before each play.
        /// </summary>
        GameFxManager.PlayFxData _fxBlastData;

        private Quaternion _startFxRot;
        
        protected override void Begin()
        {
            base.Begin();
            _config = (HeroModifierParams_Berserker) _parameters;
            
            // The third vector is the aura's scale: x and z are radius × 1.72 and y stays 1. A
            // radius of 5 gives (8.6, 1, 8.6).
            var data = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {transform.parent.position, transform.parent.forward, new Vector3(_config.radius * 1.72f, 1f, _config.radius * 1.72f)});
            GameManagers.Fx.Play(FxTarget.Local, (int) effect, data, out fxId, auraFxTransform);
            // The rotation is captured right after the aura starts, so Run can put the aura back
            // to it every run.
            _startFxRot = auraFxTransform.rotation;
            _fxBlastData = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {Vector3.zero, Vector3.zero, Vector3.zero});
        }

        public override void Refresh()
        {
            base.Refresh();
            
            // The old aura is stopped before a new one is played, so fxId only ever tracks one
            // aura. The new aura takes the parent's current position and facing.
            GameManagers.Fx.Stop(FxTarget.Local, fxId);
            var data = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {transform.parent.position, transform.parent.forward, new Vector3(_config.radius * 1.72f, 1f, _config.radius * 1.72f)});
            GameManagers.Fx.Play(FxTarget.Local, (int) effect, data, out fxId, auraFxTransform);
        }

        protected override void Run() {
            base.Run();

            auraFxTransform.transform.rotation = _startFxRot;
        }

        public override void OnDataReceived(Modifier.CommandEventData data) {
            base.OnDataReceived(data);
            if (data.modifierCommandId == HeroModifier_Berserker.c_chargeCountEvent) {
                if (data is not Modifier.DamageModifierCommandData damageData) {
                    return;
                }
                // Scale grows linearly from minRangeRatio at zero charges to 1 at full charges.
                // With a ratio of 0.3 and 5 charges, a count of 2 gives 0.3 + 2/5 × 0.7 = 0.58.
                // The float cast keeps the division from being integer division.
                float scaleFactor = _config.minRangeRatio + (float)damageData.damage / _config.charges * (1f - _config.minRangeRatio);
                // Only x and z follow the charge count; y is held at 1.
                auraFxTransform.localScale = (Vector3.one * scaleFactor).WithY(1f);
            } else if (data.modifierCommandId == HeroModifier_Berserker.c_berserkFxPlayExtra) {
                if (data is not Modifier.DamageModifierCommandData damageData) {
                    return;
                }
                
                // The damage field is treated as a percentage. A value of 50 with radius 4 gives a
                // uniform scale of 0.5 × 4 × 2 = 4.
                var scale = Vector3.one * damageData.damage / 100f * _config.radius * 2f;
                _fxBlastData.data[0] = transform.parent.position;
                _fxBlastData.data[1] = transform.parent.forward;
                _fxBlastData.data[2] = scale;
                
                // The blast id is not kept, so the Stop calls in End and Refresh target the aura
                // rather than the blast.
                GameManagers.Fx.Play(FxTarget.Local, (int) effectAura, _fxBlastData, out _, transform.parent);
            }
        }

        public override void End()
        {
            base.End();
            GameManagers.Fx.Stop(FxTarget.Local, fxId);
        }
    }
}
