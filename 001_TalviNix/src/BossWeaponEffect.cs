/*
 * Boss weapon effect that turns damage dealt into rage and answers resync requests. Setup
 * publishes the instance through the static Instance, fills the attack event's player and, on the
 * master, registers for ResReq. _OnResyncReq then reports a running special attack with the
 * c_rageResync event, which the boss weapon's ItemEffectEventHandler turns back into replayed
 * actions. Damage events credit rage scaled by the share of full damage actually dealt.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Boss weapon effects
    /// </summary>
    public abstract class BossWeaponEffect : AvatarWeaponEffect
    {
        protected BossWeaponParams _wepParams;
        
        /// <summary>
        /// Set by each Setup, so Instance returns the last boss effect that was set up.
        /// </summary>
        public static BossWeaponEffect Instance { get; private set; }
        
        public const int c_ItemEffectEvent_DamageTelegraph = 100;
        public const int c_rageResync = 101;
        
        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            Instance = this;
            _attackEventData.player = owner.player.character.RoomPlayer;
            if(GameManagers.Match.IsMaster())
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The Match null check lets destruction after the match is gone skip unregistering.
            if(GameManagers.Match != null && GameManagers.Match.IsMaster())
            GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
        }

        protected void _OnResyncReq(IEventData data)
        {
            if (_ownerState.avatar.Weapon.IsActionPlaying((int) BossWeapon.WeaponAction.SpecialAttack))
            {
                // The payload is true when either special trigger is active, telling receivers to
                // replay the triggers as well.
                SendEffectEvent(c_rageResync, 
                        _ownerState.avatar.Weapon.IsActionPlaying((int) BossWeapon.WeaponAction.SpecialAttackSecondaryTrigger) || 
                        _ownerState.avatar.Weapon.IsActionPlaying((int) BossWeapon.WeaponAction.SpecialAttackPrimaryTrigger) 
                    ? BoolEventData.c_True : BoolEventData.c_False);
            }
        }

        public virtual BossWeaponParams GetCurrentWeaponParams()
        {
            // Looked up by the parameters' name on first use and cached for later calls.
            if (_wepParams == null)
            {
                _wepParams = MatchMode.Parameters.GetBossWeapon(parameters.name);
            }
            return _wepParams;
        }

        public override bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            // Rage is credited only when both the trigger and the receiver carry rage; otherwise
            // the method returns false.
            if(damageTrigger.rage > 0 && damageReceiver.rageMultiplier > 0)
            {
                var playerEntity = PlayerEntity.GetPlayerEntity(damageReceiver.OwnerId);

                if (playerEntity == null)
                {
                    // Rage is gain multiplier × trigger rage × receiver multiplier × dealt / full
                    // damage, truncated to an int. Example: 1 × 10 × 1 × (50 / (100 × 1)) = 5.
                    int rage = (int)(_GetRageGainMultiplierAbsolute() * damageTrigger.rage *
                           damageReceiver.rageMultiplier *
                           (damageDealt / (damageTrigger.damage * damageTrigger.damageMultiplier)));
                    AvatarState.IncreaseRage(rage);
                    return true;
                }
                else if (playerEntity.character.RoomPlayer.Faction == PlayerFaction.HERO)
                {
                    var heroParams = (HeroParameters) GameManagers.Avatars
                        .GetParameters(PlayerFaction.HERO, playerEntity.character.Description.avatarId);
                    
                    // Hero hits also multiply by the weapon's rage generation ratio for the hero's
                    // avatar and class type; with the example above and a ratio of 1.5, 7.5
                    // truncates to 7.
                    var rageIncreaseByHero = (int) (_GetRageGainMultiplierAbsolute() * damageTrigger.rage *
                                                    damageReceiver.rageMultiplier *
                                                    (damageDealt /
                                                     (damageTrigger.damage * damageTrigger.damageMultiplier)) *
                                                    GetCurrentWeaponParams().GetRageGenRatio(
                                                        heroParams.avatarType, heroParams.classType));
                        
                    _ownerState.IncreaseRage(rageIncreaseByHero);
                    // Announces the gain, together with the hero's class, to RageChanged
                    // listeners.
                    GameManagers.Events.Trigger("RageChanged", 
                        Events.RageEventData.Create(
                            AvatarState.player.character.RoomPlayer, 
                            rageIncreaseByHero,
                            heroParams.classType)
                    );
                    return true;
                }
            }
            // Also reached when the receiver belongs to a player outside the hero faction.
            return false;
        }

        protected Events.AttackEventData _attackEventData = new Events.AttackEventData();
    }
}
