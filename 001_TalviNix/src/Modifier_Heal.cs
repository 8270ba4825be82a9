/*
 * Heals its stack's owner on a fixed tick and shares each heal among registered resurrect
 * modifiers. It also sends heal numbers for human healers to its effect. Healers join and leave
 * through AddHealer and RemoveHealer. While any are registered, the start time keeps moving
 * forward, so the modifier expires only once its duration has passed with no healer present.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix {
    
    public class Modifier_Heal : Modifier {

        /// <summary>
        /// These command ids are shared with the effect; ModifierEffect_Heal matches c_healNumbers.
        /// </summary>
        public const ushort c_healNumbers = 1;
        public const ushort c_fxScale = 2;
        
        private ModifierParams_Heal _config;
        private float _lastHealTick;

        /// <summary>
        /// One command object is reused for every send, with its amount, id and id list overwritten
        /// each time.
        /// </summary>
        private Modifier.DamageModifierCommandData _commandData;

        /// <summary>
        /// This set holds only healers whose player is not a bot and whose state is not
        /// isController; these are the ones heal numbers are sent for.
        /// </summary>
        private HashSet<AvatarState> _humanHealers = new HashSet<AvatarState>();
        
        private List<ushort> _damageIds = new List<ushort>();

        private List<HeroModifier_Resurrect> _ressurects;
        public override void Setup(int id, ModifierStack modifierStack) {
            base.Setup(id, modifierStack);
            _config = (_parameters as ModifierParams_Heal);
            _commandData = new Modifier.DamageModifierCommandData();

            _ressurects = new List<HeroModifier_Resurrect>();
        }

        protected override void OnUpdate() {
            base.OnUpdate();
            // Strictly more than tickRate seconds must pass. _lastHealTick starts at 0, so the
            // first tick comes once Time.time exceeds tickRate.
            if (Time.time - _lastHealTick > _config.tickRate)
            {
                _lastHealTick = Time.time;
                // The value AddResource returns is taken as the heal actually delivered, and both
                // the healer split and the numbers use it.
                var heal = _modifierStack.AddResource(ModifierStack.ModifiableParameters.HitPoints, _config.healPointsPerTick);
                _HandleHealDepletion(heal);
                _SendHealNumbers(heal);
            }

            if (_ressurects.Count > 0)
            {
                _startTime = Time.time;
            }
            
            if (Time.time - _startTime > _config.duration)
            {
                _modifierStack.RemoveModifier(_id);
            }
        }

        private void _HandleHealDepletion(float heal) {
            // Each healer gets an equal share: 30 healed across 3 healers gives 10 each. With no
            // healers the loop below does not run.
            var depletion = heal / _ressurects.Count;
            
            // Walking from the end keeps the loop valid even if the entry just visited is removed
            // during its callback.
            for (int i = _ressurects.Count - 1; i >= 0; i--) {
                _ressurects[i].OnHealDelivered(depletion);
            }
        }

        private void _SendHealNumbers(float heal) {
            // Zero or negative heals send nothing.
            if(heal <= 0f) {
                return;
            }
            if(_humanHealers.Count > 0) {
                _damageIds.Clear();
                // The cast truncates to a whole number, so 12.7 becomes 12.
                _commandData.damage = (ushort)heal;
                _commandData.modifierCommandId = c_healNumbers;

                foreach (var healer in _humanHealers) {
                    _damageIds.Add((ushort)healer.Id.Value);
                }
                

                if (_damageIds.Count > 0)
                {
                    _commandData.damage = (ushort) heal;
                    _commandData.relevantIds = _damageIds.ToArray();
                    SendToEffect(_commandData);

                }
            }
        }

        /// <summary>
        /// Every resurrect counts toward the heal split, so registering the same one twice gives it
        /// two shares, while the state set still keeps one entry. Its state becomes a number
        /// recipient only when the player is not a bot and the state is not isController.
        /// </summary>
        public void AddHealer(HeroModifier_Resurrect ress, AvatarStateModifierStack avatarStateModifierStack) {
            _ressurects.Add(ress);
            if(avatarStateModifierStack != null) {
                if ( 
                    !avatarStateModifierStack.GetAvatarState().player.character.RoomPlayer.IsBot() &&
                    !avatarStateModifierStack.GetAvatarState().isController) {
                    _humanHealers.Add(avatarStateModifierStack.GetAvatarState());
                }
            }
        }
        
        /// <summary>
        /// List.Remove drops only one occurrence. The isController check is not repeated here;
        /// Contains guards removal from the set.
        /// </summary>
        public void RemoveHealer(HeroModifier_Resurrect ress, AvatarStateModifierStack avatarStateModifierStack) {
            _ressurects.Remove(ress);
            if(avatarStateModifierStack != null) {
                if ( 
                    !avatarStateModifierStack.GetAvatarState().player.character.RoomPlayer.IsBot() && 
                    _humanHealers.Contains(avatarStateModifierStack.GetAvatarState())) {
                    _humanHealers.Remove(avatarStateModifierStack.GetAvatarState());
                }
            }
        }

    }
}
