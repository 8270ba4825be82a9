/*
 * Effect side of the arena gadget, which ties its cooldown to BossArenaActorController. Setup
 * sizes the cooldown from the controller's BossActivationCd and starts it full. Update counts it
 * down only while the arena reports IsUsable and refills it otherwise, and an activateHazards
 * command is acted on only while the arena is usable.
 */
using UnityEngine;


namespace TalviNix
{
    public class BossArenaGadgetEffect : GadgetEffect
    {
        /// <summary>
        /// Command ids travel as ints, so by declaration order activateHazards is 0 and
        /// r_trapActivation is 1; reordering changes what the gadget sends.
        /// </summary>
        public enum ArenaCommands
        {
            activateHazards,
            r_trapActivation
        }

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            BossArenaActorController arenaCtrl = BossArenaActorController.Instance;
            // Without a controller at setup time, the cooldown keeps its base values and no
            // callback is added.
            if (arenaCtrl == null)
                return;
            
            AvatarState.maxCooldown = arenaCtrl.BossActivationCd;
            AvatarState.CooldownRemaining = AvatarState.maxCooldown;
            arenaCtrl.OnUsableStateChange += OnUsableStateChange;
        }

        private void Update()
        {
            if (GameManagers.Match == null || AvatarState == null || BossArenaActorController.Instance == null || _ownerState.CurrentState == AvatarState.State.Dead
                || GameManagers.Match.GetState() != MatchManager.State.PLAY)
                return;

            BossArenaActorController arenaCtrl = BossArenaActorController.Instance; 

            if (arenaCtrl.IsUsable)
            {
                // Example: a maxCooldown of 3 and a 0.02 s frame take the value from 3 to 2.98;
                // the clamp stops it at 0.
                AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining - Time.deltaTime, 0.0f, AvatarState.maxCooldown);
            }
            else
            {
                AvatarState.CooldownRemaining = AvatarState.maxCooldown;
            }
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            BossArenaActorController arenaCtrl = BossArenaActorController.Instance;
            if (arenaCtrl == null)
                return;

            if (data.commandId == (int)ArenaCommands.activateHazards && arenaCtrl.IsUsable)
            {
                GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
                arenaCtrl.ActivateHazards();
                AvatarState.TriggerItemEffectEvent(itemId, (int)ArenaCommands.r_trapActivation);
            }
        }

        private void OnUsableStateChange(bool state)
        {
        }
    }
}
