/*
 * Boss-side gadget that asks for the arena hazards to fire. Setup registers it as the boss
 * avatar's HazardActivator and starts it unusable, ResourceChangedHandler enables it when the
 * local player's Cooldown_Base resource reaches zero, and PlayAction then sends the
 * activateHazards command to the matching effect.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossArenaGadget : BossGadget_Base
    {
        /// <summary>
        /// A fixed cost that BossGadget_Base.CanBeUsed compares with the avatar's rage points, in
        /// place of the parameters' rageCost.
        /// </summary>
        public override float RageCost { get => 100.0f; }
        public override void Setup(Avatar avatar)
        {
            _transform = transform;
            _avatar = avatar;
            // Only the master copy registers the item effect.
            if (_avatar.AvatarState.isMaster)
            {
                _avatar.AvatarState.AddItemEffect(id, itemEffect.name, parameters.name);
            }

            CanBeUsed = false;
            ((BossAvatar)_avatar).HazardActivator = this;
        }

        public override void PlayAction(int actionId)
        {
            if (CanBeUsed)
            {
                _commandIdEventData.commandId = (int)BossArenaGadgetEffect.ArenaCommands.activateHazards;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
        }

        public override void Stop()
        {

        }

        public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
            if (resource != AvatarState.Resource.Cooldown_Base)
                return;

            if (_avatar.IsLocalPlayer)
            {
                if (Mathf.Approximately(current, 0f))
                {
                    CanBeUsed = true;
                }
                else
                {
                    CanBeUsed = false;
                }
            }
        }
    }
}
