/*
 * Clears every modifier on the boss and then makes the boss immune for modifierImmunityTime.
 * TriggerEffect starts a coroutine that sets _isRunning, announces r_start, removes the modifiers
 * and blocks new ones. It then waits out the immunity, announces r_stop and clears the flag.
 * IsUnderUse mirrors that flag, so the base cooldown stays at its maximum for the whole window. On
 * the master, a resync request repeats r_start while the effect runs.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossGadgetEffect_Dispel : BossGadgetEffect_Base
    {
        private BossGadgetParams_Dispel _dispelConfig;
        private bool _isRunning = false;

        public override bool CanBeUsed
        {
            get
            {
                return base.CanBeUsed && !_isRunning;
            }
        }

        public override bool IsUnderUse
        {
            get
            {
                return _isRunning;
            }
            // The setter ignores writes, so the running flag alone decides IsUnderUse.
            protected set
            { }
        }

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            _dispelConfig = (BossGadgetParams_Dispel)_parameters;

            if (GameManagers.Events && owner.isMaster)
            {
                GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (GameManagers.Events && AvatarState.isMaster)
            {
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
            }
        }

        void _OnResyncReq(IEventData obj)
        {
            if (IsUnderUse)
            {
                AvatarState.TriggerItemEffectEvent(itemId, (int)GadgetActions.r_start);
            }
        }

        public override void TriggerEffect()
        {
            base.TriggerEffect();
            StartCoroutine(_WaitingRoutine());
        }

        IEnumerator _WaitingRoutine()
        {
            _isRunning = true;
            AvatarState.TriggerItemEffectEvent(itemId, (int)GadgetActions.r_start);
            AvatarState.ModifierStack.OnAddModifierResult += OnModifierAction;
            // Fires ModifierDispeled once per current modifier, and each event carries the full
            // count: three modifiers give three events that each carry 3. This runs before
            // RemoveAllModifiers, after which the count would be zero.
            for (int i = 0; i < AvatarState.ModifierStack.ModifiersCount; i++)
            {
                GameManagers.Events.Trigger("ModifierDispeled", Events.DispelEventData.Create(AvatarState.player.character.RoomPlayer, AvatarState.ModifierStack.ModifiersCount));
            }

            AvatarState.ModifierStack.RemoveAllModifiers();
            _bAS.BlockModifiers(_dispelConfig.modifierImmunityTime);
            yield return new WaitForSeconds(_dispelConfig.modifierImmunityTime);
            AvatarState.TriggerItemEffectEvent(itemId, (int)GadgetActions.r_stop);
            AvatarState.ModifierStack.OnAddModifierResult -= OnModifierAction;
            _isRunning = false;
        }

        private void OnModifierAction(bool success, int id)
        {
            // An add that reports failure while the window is open sends r_refresh and one more
            // ModifierDispeled event.
            if (_isRunning && !success)
            {
                AvatarState.TriggerItemEffectEvent(itemId, (int)GadgetActions.r_refresh);
                GameManagers.Events.Trigger("ModifierDispeled", Events.DispelEventData.Create(AvatarState.player.character.RoomPlayer, AvatarState.ModifierStack.ModifiersCount));
            }
        }
    }
}
