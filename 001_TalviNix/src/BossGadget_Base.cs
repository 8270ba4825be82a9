/*
 * Client-side base for boss gadgets. Setup resolves the parameters and reads which cooldown
 * resource to watch. ResourceChangedHandler marks the gadget usable for the local player when that
 * resource reaches zero, CanBeUsed adds the rage requirement, and PlayAction sends the start
 * command to the effect side.
 */
using UnityEngine;

namespace TalviNix
{
    public abstract class BossGadget_Base : Gadget
    {
        protected BossGadgetParams _config;
        protected AvatarState.Resource _resource;

        public override bool CanBeUsed
        {
            get
            {
                // Example: 40 rage against a cost of 50 blocks use, whatever the state of the
                // cooldown.
                return base.CanBeUsed && _avatar.AvatarState.RagePoints >= RageCost;
            }
            protected set
            {
                base.CanBeUsed = value;
            }
        }
        public virtual float RageCost { get => ((BossGadgetParams)_parameters).rageCost; }

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);

            if (!string.IsNullOrEmpty(parameters.name))
            {
                _parameters = MatchMode.Parameters.GetBossGadget(parameters.name);
            }

            _config = _parameters as BossGadgetParams;
            // This must match the resource that the effect side ticks down, because
            // ResourceChangedHandler ignores every other resource.
            _resource = _config.cooldownType;
        }

        public override void PlayAction(int actionId)
        {
            base.PlayAction(actionId);
            if (CanBeUsed)
            {
                _commandIdEventData.commandId = (int)BossGadgetEffect_Base.GadgetActions.start;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            }
        }

        public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
            if (resource != _resource)
                return;

            if (_avatar.IsLocalPlayer)
            {
                // Approximately treats tiny leftovers from the countdown as zero.
                if (Mathf.Approximately(current, 0f))
                {
                    canBeUsed = true;
                }
                else
                {
                    canBeUsed = false;
                }
            }
        }

    }
}
