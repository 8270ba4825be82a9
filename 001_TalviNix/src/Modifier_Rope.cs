/*
 * Counts rope stacks up to the configured cap and tells the rope effect to add one stack for each
 * accepted refresh. Refreshes at the cap are ignored entirely, without calling the base Refresh.
 */
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    /// <summary>
    /// Used as a "SLOW" modifier for the boss
    /// Can be stackable to also RESTRICT MOVEMENT to the hero.
    /// </summary>
    public class Modifier_Rope : Modifier
    {
        private ModifierParams_Rope _stackableSlowConfig = default;
        private int _stackCount = 1;
        
        AvatarStateModifierStack _avatarStateStack;
        
        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);
            _stackableSlowConfig = (ModifierParams_Rope) _parameters;
            _avatarStateStack = _modifierStack as AvatarStateModifierStack;
            _stackCount = 1;
        }

        public override void Refresh()
        {
            // With maxStackCount 2, only the first refresh is accepted, because Setup already
            // counts one stack.
            if (_stackCount < _stackableSlowConfig.maxStackCount)
            {
                _stackCount++;
                base.Refresh();
                // The effect applies the actual slow. Reaching the cap on an avatar state also
                // reports the SlowMo combo to the issuers.
                _commandEventData.modifierCommandId = (ushort) ModifierEffect_Rope.Command.AddToStack;
                SendToEffect(_commandEventData);

                if (_avatarStateStack)
                {
                    if (_stackCount == _stackableSlowConfig.maxStackCount)
                    {
                        Modifier.TriggerComboSuccess(_issuingIds, "SlowMo");
                    }
                }
            }
        }
    }
}
