/*
 * Deals poison damage over time to the stack's owner. Every dotRate seconds, OnUpdate damages the
 * stack on behalf of the latest issuer. It then raises an AttackDamage event for each issuing hero
 * and sends the non-bot ids to the poison effect for damage numbers. Refreshes count stacks, and
 * every even stack on an avatar state adds the sickness modifier.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    /// <summary>
    /// Poison applied to the avatarState / actorState
    /// </summary>
    public class Modifier_Poison : Modifier
    {
        private ModifierParams_Poison _config = default;
        private int _stackCount;
        
        public const ushort c_damageNumber = 1;
        
        private float _lastDotHit;

        private Modifier.DamageModifierCommandData _debuffDamageData = default;
        private DamageTrigger _dmgTrigger = default;
        private AvatarStateModifierStack _stateStack;
        
        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);
            // The trigger stays disabled and only carries the owner and the damage type for the
            // AttackDamage events.
            _dmgTrigger = GetComponent<DamageTrigger>();
            _dmgTrigger.enabled = false;
            _dmgTrigger.damageType = DamageType.Debuff;
            _stateStack = _modifierStack as AvatarStateModifierStack;
            _config = (ModifierParams_Poison)_parameters;
            _stackCount = 1;
        }
        
        
        List<ushort> _damageIds = new List<ushort>();
        Events.DamageEventData _damageEventData = new Events.DamageEventData();
        protected override void OnUpdate()
        {
            if (Time.time - _lastDotHit > _config.dotRate)
            {
                _lastDotHit = Time.time;
                // The total damage is spread across the duration. With the defaults of 300 damage
                // and 0.8 s ticks, a 10 s duration gives 300 / 10 * 0.8 = 24 damage per tick.
                var dmg = ((_config.dotDamage / _config.duration) * _config.dotRate);
                // Damage is credited to the most recent issuer, which is the last entry in
                // _issuingIds.
                _modifierStack.ReceiveDamage(_issuingIds[_issuingIds.Count - 1],
                    dmg, DamageType.Debuff, HeroRageLevel.Level2);

                _SendDamageNumbers(dmg);
            }
            
            base.OnUpdate();
        }

        private void _SendDamageNumbers(float damage)
        {
            if (_debuffDamageData == null)
                _debuffDamageData = new Modifier.DamageModifierCommandData();
            // The damage is truncated to a ushort, so any fraction is dropped.
            _debuffDamageData.damage = (ushort)damage;
            _debuffDamageData.modifierCommandId = c_damageNumber;
            _damageIds.Clear();
            // Walks the issuers newest first. Bots still raise damage events but are left out of
            // the damage-number ids.
            for (int i = _issuingIds.Count - 1; i >= 0; i--)
            {
                var player = PlayerEntity.allHeroPlayers.Find(p => p.Id.Value == _issuingIds[i].Value);
                if (player != null)
                {
                    if (!player.character.RoomPlayer.IsBot())
                        _damageIds.Add((ushort)player.Id.Value);
                    
                    //Send damage event
                    _dmgTrigger.Owner = player.Id;
                    _dmgTrigger.OwnerAvatarState = player.AvatarState;

                    _damageEventData.damage = damage;
                    _damageEventData.player = player.AvatarState.player.character.RoomPlayer;
                    _damageEventData.receiver = player.AvatarState.PlayerCollision.DmgReceivers[0];
                    _damageEventData.trigger = _dmgTrigger;
                    
                        
                    GameManagers.Events.Trigger("AttackDamage", _damageEventData);
                    
                }
            }
            
            // Nothing is sent to the effect when every issuer is a bot or is not found among the
            // heroes.
            if (_damageIds.Count > 0)
            {
                _debuffDamageData.relevantIds = _damageIds.ToArray();
                SendToEffect(_debuffDamageData);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            _stackCount++;
            // Setup leaves the count at 1, so the first Refresh makes 2 and adds sickness, the
            // next makes 3 and does not, and the one after makes 4 and adds it again.
            if (_stackCount != 0 && _stackCount % 2 == 0 && _stateStack)
            {
                Modifier.TriggerComboSuccess(_issuingIds, "Sickness");

                _modifierStack.AddModifier(_config.sicknessParams.name, _issuingIds[_issuingIds.Count - 1]);
            }
        }
    }
}
