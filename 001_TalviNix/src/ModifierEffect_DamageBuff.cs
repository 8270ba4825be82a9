/*
 * Shows the damage buff and applies its attack speed part. On begin it plays an effect on this
 * transform and an aura on the parent, and adds attkSpeedMultiplier to attack speed. On end it
 * stops the effect held in fxId and subtracts the same amount.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_DamageBuff : ModifierEffect
    {
        public GameFxAssetReference effect;
        public GameFxAssetReference effectAura;
    
        private ModifierParams_DamageBuff _config;
        private int fxId;
        
        protected override void Begin()
        {
            base.Begin();
            _config = (ModifierParams_DamageBuff) _parameters;

            var data = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {transform.parent.position, transform.parent.forward});
            GameManagers.Fx.Play(FxTarget.Local, (int) effect, data, out fxId, transform);
            var data2 = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {transform.parent.position, transform.parent.forward, Vector3.one * 10f});
            // Both plays write to fxId, so after this line it holds the aura's id, and that is the
            // id End stops.
            GameManagers.Fx.Play(FxTarget.Local, (int) effectAura, data2, out fxId, transform.parent);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier, _config.attkSpeedMultiplier);
        }

        public override void End()
        {
            base.End();
            GameManagers.Fx.Stop(FxTarget.Local, fxId);
            // Subtracting the configured value undoes the addition made in Begin, provided the
            // config has not changed in between.
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier, -_config.attkSpeedMultiplier);
        }
    }
}
