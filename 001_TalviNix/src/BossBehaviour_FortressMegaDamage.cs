/*
 * Tells the local player's fortress weapon when a mega-damage phase begins and when it ends. It
 * does this by sending an effect command through the avatar's item event, after the base behaviour
 * has run.
 */
using Bolt;
using UnityEngine;

namespace TalviNix
{
  public class BossBehaviour_FortressMegaDamage: BossBehaviour_MegaDamage
  {
    /// <summary>
    /// Play and Stop reuse this one event object and change only its commandId before each send.
    /// </summary>
    AvatarItem.EffectCommandEventData _eventData = new AvatarItem.EffectCommandEventData();

    public override void Play(IEventData data)
    {
      base.Play(data);

      if (_avatar.IsLocalPlayer
        && _avatar.Weapon)
      {
        _eventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.MegaDamageBegin;
        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, _avatar.Weapon.id, _eventData);
      }
    }

    public override void Stop()
    {
      base.Stop();

      if (_avatar.IsLocalPlayer
        && _avatar.Weapon)
      {
        _eventData.commandId = (int)BossWeaponEffect_Fortress.UpdateType.MegaDamageEnd;
        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, _avatar.Weapon.id, _eventData);
      }
    }
  }
}
