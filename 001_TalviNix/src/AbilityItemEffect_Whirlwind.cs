/*
 * Runs a timed whirlwind on the avatar's master instance. A start command is accepted only once
 * the cooldown has elapsed. It resets the cooldown, enables a spherical damage trigger and raises
 * mega-damage protection for the configured duration. A coroutine ends the whirlwind after that
 * time, or a stop command ends it early with the same steps. Hits are scaled by the owner's
 * ability damage multiplier and reported as damage numbers or effect events.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;

	public class AbilityItemEffect_Whirlwind : AbilityItemEffect
    {
		public enum ItemEvents
		{
			startWirlwind,
			stopWirlwind,
			rStart,
			rStop,
			rDamage
		}

        #pragma warning disable 649

        public DamageTrigger damageTrigger;
        public SphereCollider triggerCollider;

        #pragma warning restore
       
        private bool _wirlwindActive;
        private AbilityItemParams_Whirlwind _config;
        private HeroModifierStack _heroStack;

        // megaDmgProtection
        private bool _megaDamageProtectionActive;
        /// <summary>
        /// This changes the shared megaDamageProtections counter only on real transitions, so each
        /// raise is matched by exactly one lowering; the owner must be a HeroAvatarState.
        /// </summary>
        private bool _MegaDamageProtection
        {
            get { return _megaDamageProtectionActive; }
            set
            {
                if(_megaDamageProtectionActive == value)
                    return;
                _megaDamageProtectionActive = value;
                ((HeroAvatarState) AvatarState).megaDamageProtections += value ? 1 : -1;
            }
        }

        void Update()
        {
            if(AvatarState == null || !AvatarState.isMaster)
                return;

            if(GameManagers.Match == null || GameManagers.Match.GetState() != MatchManager.State.PLAY || _ownerState.CurrentState == AvatarState.State.Dead)
                return;

            // The cooldown only ticks while the whirlwind is inactive.
            if(!_wirlwindActive)
                AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining - Time.deltaTime, 0, AvatarState.maxCooldown);
        }

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
	    {
			base.Setup(owner, itemId, paramsKey);

	        _config = (AbilityItemParams_Whirlwind) _parameters;
            triggerCollider.radius = _config.radius;

			// Initial damage only; the pre-apply handler recomputes it before every hit.
			damageTrigger.damage = (int) _config.damage;
			damageTrigger.DamageEvent += DamageTrigger_DamageEvent;
            damageTrigger.OnPreApplyDamageEvent += DamageTrigger_OnPreApplyDamageEvent;
			damageTrigger.Owner = _ownerState.Id;
			damageTrigger.OwnerAvatarState = _ownerState;

			damageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;

            // The trigger stays off until WwRoutine enables it.
            if(damageTrigger != null)
                damageTrigger.gameObject.SetActive(false);

	        AvatarState.maxCooldown = _config.cooldown;
	        AvatarState.CooldownRemaining = AvatarState.maxCooldown;
	        _heroStack = _ownerState.ModifierStack as HeroModifierStack;
        }

	    private void DamageTrigger_OnPreApplyDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver)
	    {
            // Damage is recomputed from the base config damage on each hit, so multipliers never
            // compound; e.g. damage 40 with a 1.5 multiplier gives 60.
            damageTrigger.damage = (int)( _config.damage * _heroStack.GetResource(ModifierStack.ModifiableParameters.AbilityDamageMultiplier));
        }

	    private bool DamageTrigger_DamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
	    {
			// Hits from non-human players, or with no damage, produce no feedback; every path
			// returns false.
			if(!AvatarState.player.character.RoomPlayer.IsHuman() || damage <= 0f)
				return false;

		    if(AvatarState.isController)
		    {
		        // The number shown is damage × damageMultiplier × rate, rounded (e.g. 60 × 1 × 0.5
		        // gives 30). It is placed on the sphere's surface toward the receiver, so radius 4
		        // and a receiver due east puts it 4 units east of the hero.
		        var dmgEvent = new GameFxManager.PlayFxData(AvatarState.Id, new Vector3[1])
		        {
		            dmgData = {damage = Mathf.RoundToInt(damageTrigger.damage * damageTrigger.damageMultiplier * damageTrigger.rate), dmgType = (int) DamageType.AreaDamage},
		            data = {[0] = transform.position + (damageReceiver.transform.position - transform.position).normalized * _config.radius}
		        };

		        var effectId = 0;
		        GameManagers.Fx.PlayOnController(_ownerState, GameManagers.Fx.damageNumbers, dmgEvent, out effectId);

                return false;
            }

            // Non-controller instances instead send an rDamage event.
            SendEffectEvent((int) ItemEvents.rDamage);
            return false;
        }

	    public override void EffectCommandHandler (AvatarItem.EffectCommandEventData data)
	    {
            // A start while already active does nothing, and a start while cooling down only
            // re-sends the remaining time.
            if(data.commandId == (int)ItemEvents.startWirlwind && !_wirlwindActive)
            {
                if(AvatarState.CooldownRemaining <= 0f)
                {
                    // The cooldown is set before the coroutine starts, and since Update pauses
                    // during the whirlwind, the full cooldown counts from its end.
                    AvatarState.CooldownRemaining = AvatarState.maxCooldown;
                    GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
                    StartCoroutine(WwRoutine ());
                    _wirlwindActive = true;
                    return;
                }
                _RecheckCooldown();
			    return;
			}      

			if(data.commandId == (int)ItemEvents.stopWirlwind && _wirlwindActive)
			{
			    _wirlwindActive = false;
				AvatarState.TriggerItemEffectEvent (itemId, (int) ItemEvents.rStop);
                if(damageTrigger != null)
                    damageTrigger.gameObject.SetActive(false);
                _MegaDamageProtection = false;
				// This cancels WwRoutine's pending wait, so its end steps do not run a second
				// time.
				StopAllCoroutines ();
			    return;
			}
		}

	    protected override void OnResyncRequest()
	    {
	        base.OnResyncRequest();
            // Re-sends rStart so a resyncing client sees the whirlwind as active.
            if(_wirlwindActive)
				AvatarState.TriggerItemEffectEvent(itemId, (int) ItemEvents.rStart);
	    }

	    private IEnumerator WwRoutine()
		{
		    if(damageTrigger != null)
                damageTrigger.gameObject.SetActive(true);
		    _MegaDamageProtection = true;
            AvatarState.TriggerItemEffectEvent(itemId, (int) ItemEvents.rStart);
			yield return new WaitForSeconds(_config.duration);
		    _wirlwindActive = false;

			AvatarState.TriggerItemEffectEvent(itemId, (int) ItemEvents.rStop);
            if(damageTrigger != null)
                damageTrigger.gameObject.SetActive(false);
            _MegaDamageProtection = false;

            yield return null;
        }
	}
}
