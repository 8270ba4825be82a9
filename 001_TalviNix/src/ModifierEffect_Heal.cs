/*
 * Shows a heal. On begin it plays an effect on this transform and an aura on the parent. It turns
 * heal-number commands from Modifier_Heal into a floating heal number for the first listed healer
 * who is a local hero player. Each command carries the healed amount in its damage field and the
 * healer ids in relevantIds.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_Heal : ModifierEffect
    {
        public GameFxAssetReference effect;
        public GameFxAssetReference effectAura;
    
        private ModifierParams_Heal _config;
        private int fxId;

        private GameFxManager.PlayFxData _damageNumberFxData;
        
        protected override void Begin()
        {
            base.Begin();
            _config = (ModifierParams_Heal) _parameters;

            var data = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {transform.parent.position});
            GameManagers.Fx.Play(FxTarget.Local, (int) effect, data, out fxId, transform);
            var data2 = new GameFxManager.PlayFxData(_modifierStack.Id, new[] {transform.parent.position, transform.parent.forward, Vector3.one * 10f});
            // The second play overwrites fxId, so the aura's id is the one End stops.
            GameManagers.Fx.Play(FxTarget.Local, (int) effectAura, data2, out fxId, transform.parent);
        }

        public override void OnDataReceived(Modifier.CommandEventData data) {
            base.OnDataReceived(data);
            if (data.modifierCommandId == Modifier_Heal.c_healNumbers) {
                if (data is not Modifier.DamageModifierCommandData damageData) {
                    return;
                }
                for (int i = 0; i < damageData.relevantIds.Length; i++)
                {
                    // Ids are checked in order, and the first hero player that matches and is
                    // local to this room is used. The method returns after that one number, so a
                    // command shows at most one.
                    var heroPlayer = PlayerEntity.allHeroPlayers.Find(p =>
                        p.Id.Value == damageData.relevantIds[i] && GameManagers.Room.IsLocal(p.character.RoomPlayer));
                    if (heroPlayer != null) {
                        // The data object is created once, with the first matching player's id.
                        // Later commands reuse it, changing only the position and the amount.
                        if (_damageNumberFxData == null)
                        {
                            _damageNumberFxData = new GameFxManager.PlayFxData(heroPlayer.Id,
                                new[] {Vector3.zero},
                                null,
                                new GameFxManager.DamageFxData()); 
                        }

                        // The number appears 10 units above this effect's position.
                        _damageNumberFxData.data[0] = transform.position + Vector3.up * 10f;
                        _damageNumberFxData.dmgData.dmgType = (ushort) DamageType.Heal;
                        _damageNumberFxData.dmgData.damage = damageData.damage;
                        GameManagers.Fx.Play(FxTarget.Local, (int) GameManagers.Fx.damageNumbers,
                            _damageNumberFxData, out _);
                        return;
                    }
                }



            }
        }

        public override void End()
        {
            base.End();
            GameManagers.Fx.Stop(FxTarget.Local, fxId);
        }
    }
}
