/*
 * Plays a local visual effect while the mighty-blow modifier is active. It uses the hero effect
 * when the stack owner is a hero or the stack is not an avatar-state stack, and the boss effect
 * otherwise. The effect stops when the modifier ends. It also stops when the gankorama command
 * arrives, which in addition plays the boss mega-damage announcer sound and triggers the announcer
 * event.
 */
using TalviNix;
using UnityEngine;

namespace TalviNix
{
  public class ModifierEffect_MightyBlow : ModifierEffect
  {
    public GameFxAssetReference boss;
    public GameFxAssetReference hero;

    private int fxId;

    private AvatarStateModifierStack _avatarStateModifierStack;

    protected override void Begin()
    {
      base.Begin();

      _avatarStateModifierStack = _modifierStack as AvatarStateModifierStack;
      // A stack that is not an avatar-state stack falls into the hero branch, because the null
      // check comes first.
      if (_avatarStateModifierStack == null || _avatarStateModifierStack.GetAvatarState().player.character.RoomPlayer.Faction == PlayerFaction.HERO)
      {
        GameManagers.Fx.Play(FxTarget.Local, hero, GameFxManager.PlayFxData.c_Null, out fxId, transform);
      }
      else
      {
        GameManagers.Fx.Play(FxTarget.Local, boss, GameFxManager.PlayFxData.c_Null, out fxId, transform);
      }
    }

    public override void End()
    {
      GameManagers.Fx.Stop(FxTarget.Local, fxId);

      base.End();
    }

    public override void OnDataReceived(Modifier.CommandEventData data)
    {
      base.OnDataReceived(data);

      if (data.modifierCommandId == Modifier_MightyBlow.e_gankorama)
      {
        GameManagers.Fx.Stop(FxTarget.Local, fxId);
        SoundManager.Play(SoundManager.AnnouncerEvent.BossMegaDamage);
        GameManagers.Events.Trigger("AnnEvents", new IntEventData((int)GameEventsAnnouncer.AnnouncerEvent.Gankorama));
      }
    }
  }
}
