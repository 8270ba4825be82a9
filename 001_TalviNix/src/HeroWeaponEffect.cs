/*
 * Turns dealt damage into rage for heroes with a selectable gadget, reports rage-ability success,
 * relays each hit to listeners, and answers weapon-flash commands with a boolean effect event.
 */
using UnityEngine;

namespace TalviNix
{
  public class HeroWeaponEffect : AvatarWeaponEffect
  {
    /// <summary>
    /// Invoked after rage is added, with the trigger, the receiver, the damage dealt and the
    /// truncated rage before the gain multiplier.
    /// </summary>
    public System.Action<DamageTrigger, DamageReceiver, float, float> OnDamageEventRelay;
    public const ushort c_weaponFlashOn = 100;
    public const ushort c_weaponFlashOff = 101;
    public const ushort c_weaponFlashResponse = 4;

    /// <summary>
    /// Combo levels a melee weapon sends with HeroGeometry.AnimationEvent.ComboLevel, and the
    /// attack kinds its slash command carries in ids[0].
    /// </summary>
    public enum ActionId { Attack, HeavyAttack, UGHeavyAttack }
    public enum DamageMode { MediumAttack, HeavyAttack, HeavyDodgeAttack }

    protected Events.AttackEventData _attackEventData = new Events.AttackEventData();
    protected Events.HeroRageEventData _rageEventData = new Events.HeroRageEventData();
    protected Transform _transform;

    public override bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
    {
      if (((HeroAvatar) AvatarState.avatar).SelectableGadget != null)
      {
        // Rage scales with the fraction of full damage dealt and is truncated: trigger rage 10,
        // receiver multiplier 1.5, damage 20 × 1 with 10 dealt gives 10 × 1.5 × 0.5 = 7.5, so 7.
        int rage = (int) (damageTrigger.rage * damageReceiver.rageMultiplier * (damageDealt / (damageTrigger.damage * damageTrigger.damageMultiplier)));
        AvatarState.IncreaseRage(rage * _GetRageGainMultiplierAbsolute());
        if (damageTrigger.rageLevel > 0)
        {
          _rageEventData.level = damageTrigger.rageLevel;
          GameManagers.Events.Trigger("RageAbilitySuccess", _rageEventData);
        }
        if (OnDamageEventRelay != null) {
          OnDamageEventRelay(damageTrigger, damageReceiver, damageDealt, rage);
        }
        // With a gadget, success means some rage was earned; without one, it means any damage was
        // dealt.
        return rage > 0;
      }
      return damageDealt > 0.0f;
    }

    public override void Setup(AvatarState owner, int itemId, string paramsKey)
    {
      base.Setup(owner, itemId, paramsKey);
      // The rage event's player is set only once, while the attack and action data take the
      // owner's player on every Setup.
      if (_rageEventData.player == null)
        _rageEventData.player = AvatarState.player.character.RoomPlayer;
      _attackEventData.player = owner.player.character.RoomPlayer;
      _actionData.player = owner.player.character.RoomPlayer;
      // Both multipliers return to 1 on every Setup.
      RageGainMultiplier = 1f;
      DamageMultiplier = 1f;
      _transform = transform;
    }

    public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
    {
      base.EffectCommandHandler(data);
      switch (data.commandId)
      {
        // Flash on and flash off both reply on c_weaponFlashResponse, carrying true or false.
        case c_weaponFlashOn: 
        {
          SendEffectEvent(c_weaponFlashResponse, BoolEventData.c_True);
          break;
        }
        case c_weaponFlashOff: 
        {
          SendEffectEvent(c_weaponFlashResponse, BoolEventData.c_False);
          break;
        }
      }
    }
  }
}
