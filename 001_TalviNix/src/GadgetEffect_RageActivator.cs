/*
 * Rage activator gadget. For hero owners, it pins the owner's minimum and maximum rage points to
 * the configured rage cost and resolves a list of modifier assets to ids. Commands from the item
 * then either remove those modifiers from the owner's stack or ask to start the rage attack, which
 * is answered with startRageAttack. After a resync request from the base class, a running boss
 * special attack is reported the same way.
 */
using System.Collections.Generic;
using TalviNix.Assets;

namespace TalviNix
{
    public class GadgetEffect_RageActivator : GadgetEffect
    {
        /// <summary>
        /// These values are used as the int command and event ids.
        /// </summary>
        public enum RageActivatorEffects
        {
            ragePointsSetup,
            removeRageModifiers,
            reqRageAttack,
            startRageAttack,
            resyncRageAmmount
        }

        public DataAssetReference[] removableModifiers;
        private List<int> _removableIds;
        
        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            
            Gadget_RageItemParams heroParams = _parameters as Gadget_RageItemParams;
            
            if (_ownerState.player.character.RoomPlayer.Faction != PlayerFaction.HERO)
                return;
            
            _ownerState.minRagePoints = 
                _ownerState.maxRagePoints = 
                    heroParams.rageCost;
            
            _removableIds = new List<int>();

            // Ids are collected in reverse order of the asset array.
            for (int i = removableModifiers.Length - 1; i >= 0; i--)
            {
                MatchMode.Parameters.GetModifier(removableModifiers[i].name, out var modifierId);
                _removableIds.Add(modifierId);
            }
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            base.EffectCommandHandler(data);
            
            if (data.commandId == (int)RageActivatorEffects.removeRageModifiers)
            {
                for (int i = _removableIds.Count - 1; i >= 0; i--)
                {
                    _ownerState.ModifierStack.RemoveModifier(_removableIds[i]);
                }
                
                return;
            }

            if(data.commandId == (int)RageActivatorEffects.reqRageAttack)
            {
                // A raging owner gets startRageAttack with empty data; otherwise the event carries
                // the current rage points as a float.
                if (_ownerState.IsRaging)
                {
                    SendEffectEvent((int)RageActivatorEffects.startRageAttack, AvatarItemEffect.EventData.c_Empty);
                }
                else
                {
                    _RecheckRagePoints();
                }
            }
        }

        public void _RecheckRagePoints()
        {
            SendEffectEvent((int) RageActivatorEffects.startRageAttack,
                new FloatEventData(_ownerState.RagePoints));
        }
        
        protected override void OnResyncRequest()
        {
            base.OnResyncRequest();
            
            // Runs after the base class's random delay of 0.05 to 0.3 seconds, and re-sends
            // startRageAttack only while the special attack is playing.
            if (_ownerState.avatar.Weapon.IsActionPlaying((int) BossWeapon.WeaponAction.SpecialAttack))
            {
                SendEffectEvent((int)RageActivatorEffects.startRageAttack, AvatarItemEffect.EventData.c_Empty);
            }
        }
    }
}
