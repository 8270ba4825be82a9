/*
 * Client-side half of the shredder ability. Pressing the ability sends the controller direction to
 * AbilityItemEffect_Shredder as a spawn request, and Stop asks for the shredder to be killed.
 * Effect events toggle the playing flag and a power-loss HUD, which is kept facing the camera.
 */
using UnityEngine;

namespace TalviNix
{
  public class AbilityItem_Shredder : AbilityItem
  {
    public GameObject powerLossHud;
    private AvatarItem.EffectParamsEventData _paramEventData;
    private HeroController _controller;

    public override void Setup(Avatar avatar)
    {
      base.Setup(avatar);
      ((HeroAvatar) this._avatar).AbilityItem = this;
      HeroBehaviour_ActivableRageGadget rages =
        (HeroBehaviour_ActivableRageGadget) this._avatar.GetBehaviour(typeof(HeroBehaviour_ActivableRageGadget));
      
      // Reused parameter event whose data holds the three direction components written in
      // PlayAction.
      _paramEventData = new AvatarItem.EffectParamsEventData(0, 3);
      _controller = HeroController.Get(_avatar.AvatarState.player.character);
      
      this.ColorableColor = this._avatar.PlayerCharacter.RoomPlayer.Description.color;
      this.powerLossHud.gameObject.SetActive(false);
      this.CanBeUsed = false;
      this.abilityAuraFx.SetActive(false);
    }

    public override void ItemEffectEventHandler(int effectEvent, IEventData data)
    {
      base.ItemEffectEventHandler(effectEvent, data);
      switch ((AbilityItemEffect_Shredder.ItemEvents) effectEvent)
      {
        case AbilityItemEffect_Shredder.ItemEvents.rShredderActive:
          // The playing flag follows the effect's events rather than PlayAction, so it becomes
          // true only once the actor has spawned.
          this._isPlaying = true;
          break;
        case AbilityItemEffect_Shredder.ItemEvents.rShredderInactive:
          // The HUD is hidden when the shredder goes inactive, as well as when power returns.
          this.powerLossHud.gameObject.SetActive(false);
          this._isPlaying = false;
          break;
        case AbilityItemEffect_Shredder.ItemEvents.rShredderPowerOn:
          this.powerLossHud.gameObject.SetActive(false);
          break;
        case AbilityItemEffect_Shredder.ItemEvents.rShredderPowerOff:
          this.powerLossHud.gameObject.SetActive(true);
          break;
      }
    }

    public override void PlayAction(int actionId)
    {
      if (!this.CanBeUsed)
        return;
      this._paramEventData.data[0] = this._controller.Direction.x;
      this._paramEventData.data[1] = this._controller.Direction.y;
      this._paramEventData.data[2] = this._controller.Direction.z;
      this._paramEventData.commandId = (int) AbilityItemEffect_Shredder.ItemEvents.spawnShredder;
      this._avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, this._paramEventData);
      // CanBeUsed is cleared at once, so a second press sends nothing until something sets it
      // again.
      this.CanBeUsed = false;
      if (this.abilityActivationFx != null)
        this.abilityActivationFx.SetActive(true);
    }

    public override void Stop()
    {
      base.Stop();
      this._commandIdEventData.commandId = (int) AbilityItemEffect_Shredder.ItemEvents.killShredder;
      this._avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, this.id, this._commandIdEventData);
    }

    private void LateUpdate()
    {
      // Runs after Update so the HUD turns toward the camera on each frame it is visible.
      if (GameCamera.instance && this.powerLossHud.activeInHierarchy)
        GameCamera.instance.FaceMe(this.powerLossHud.transform);
    }
  }
}
