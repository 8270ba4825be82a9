/*
 * Plays the visual side of poison on the affected target and shows poison damage numbers to the
 * local player. Begin picks a looping fx from the target kind and faction, and keeps its id so End
 * can stop it. OnDataReceived handles the damage-number commands that Modifier_Poison sends. It
 * spawns one floating number above the target for the first listed hero id that belongs to a local
 * player.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Player to hero and boss does different things
    /// </summary>
    public class ModifierEffect_Poison : ModifierEffect
    {
        public GameFxAssetReference boss = default;
        public GameFxAssetReference hero = default; 
        
        int _dotFxId;

        private GameFxManager.PlayFxData _damageNumberFxData;
        private AvatarStateModifierStack _stateStack;
        private ActorModifierStack _actorStack;
        protected override void Begin()
        {
            base.Begin();

            // An avatar-state stack means a player target: boss-faction players get the boss fx,
            // and every other faction gets the hero fx.
            _stateStack = _modifierStack as AvatarStateModifierStack;
            if (_stateStack)
                GameManagers.Fx.Play(FxTarget.Local,
                    _stateStack.GetAvatarState().player.character.RoomPlayer.Faction == PlayerFaction.BOSS
                        ? boss : hero, 
                    GameFxManager.PlayFxData.c_Null, 
                    out _dotFxId, transform);
            else
            {
                // Any other stack is kept as an actor stack, which is null if the cast fails, and
                // gets the hero fx. The cast result is read later for the target's height.
                _actorStack = _modifierStack as ActorModifierStack;
                GameManagers.Fx.Play(FxTarget.Local, 
                    hero, 
                    GameFxManager.PlayFxData.c_Null, out _dotFxId, transform);
            }
        }

        public override void End()
        {
            base.End();
            
            GameManagers.Fx.Stop(FxTarget.Local, _dotFxId);
        }

        public override void OnDataReceived(Modifier.CommandEventData data)
        {
            base.OnDataReceived(data);
            
            //Damage numbers for the poison damage
            if (data.modifierCommandId.Equals(Modifier_Poison.c_damageNumber))
            {
                if (data is Modifier.DamageModifierCommandData damageData)
                {
                    for (int i = 0; i < damageData.relevantIds.Length; i++)
                    {
                        var target = PlayerEntity.allHeroPlayers.Find(
                            p => p.Id.Value == damageData.relevantIds[i] && GameManagers.Room.IsLocal(p.character.RoomPlayer));
                        if (target != null)
                        {
                            //Create damage number data
                            if (_damageNumberFxData == null)
                                _damageNumberFxData = new GameFxManager.PlayFxData(EntityId.Invalid, 
                                    new Vector3[1], 
                                    null, 
                                    new GameFxManager.DamageFxData());
                            // Numbers float 10 units above the effect, plus the target's geometry
                            // height when a stack is known. For example, a height of 4 puts the
                            // number 14 units above transform.position.
                            float height = 10;
                            if (_stateStack)
                                height += _stateStack.GetAvatarState().avatar.Geometry.height;
                            else if (_actorStack)
                                height += _actorStack.GetActor().Geometry.height;
                            
                            _damageNumberFxData.owner = target.Id;
                            _damageNumberFxData.data[0] = transform.position + Vector3.up * (height);
                            _damageNumberFxData.dmgData.dmgType = (int)DamageType.Debuff;
                            _damageNumberFxData.dmgData.damage = damageData.damage;
                            
                            GameManagers.Fx.Play(FxTarget.Local, GameManagers.Fx.damageNumbers, 
                                _damageNumberFxData, out var _);
                            // Returns after the first local match, so at most one number is shown
                            // per command.
                            return;
                        }
                    }
                }
            }
        }
    }
}
