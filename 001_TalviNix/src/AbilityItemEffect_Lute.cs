/*
 * Runs a lute ability on the master avatar copy. An activation request opens a timed window, and
 * each launchAttack during that window sends out an expanding arc-shaped shock wave. The wave's
 * sphere trigger grows until it reaches the configured radius. For human owners, hits spawn an
 * effect showing the damage dealt.
 */
using System.Collections;
using UnityEngine;


namespace TalviNix
{
	public class AbilityItemEffect_Lute : AbilityItemEffect
	{
		/// <summary>
		/// The integer values are shared with AbilityItem_Lute as command and event ids, so member
		/// order matters.
		/// </summary>
		public enum ItemEvents
		{
			activationReq,
			deactivationReq,
			activate,
			deactivate,
			launchAttack,
			r_launchFx,
		}

		[Header("References")]
		public SphereCollider damageTriggerCollider;
		public DamageArcArea damageTrigger;
		public GameFxAssetReference hit;

		AbilityItemParams_Lute _config;

		bool _luteActive = false;

		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);
			_config = (AbilityItemParams_Lute)this._parameters;
			owner.maxCooldown = _config.cooldown;
			AvatarState.CooldownRemaining = AvatarState.maxCooldown;
			// The damage area is bound to the owner and team once here; the collider stays off
			// until a wave is launched.
			damageTrigger.arcRange = _config.shockArc;
			damageTrigger.Owner = _ownerState.Id;
			damageTrigger.TeamId = _ownerState.player.character.RoomPlayer.TeamId;
			damageTrigger.OwnerAvatarState = _ownerState;
			damageTrigger.DamageEvent += DamageTrigger_DamageEvent;
			damageTriggerCollider.enabled = false;

		}

		private void Update()
		{
			if (this.AvatarState == null) { return; }
			if (this.AvatarState.isMaster)
			{
				if ((GameManagers.Match != null) && 
					(GameManagers.Match.GetState() == MatchManager.State.PLAY) &&
					(this._ownerState.CurrentState != AvatarState.State.Dead))
				{
		
					if (!_luteActive)
					{
						// Cooldown counts down only while the window is closed, after being set to
						// its maximum on activation.
						AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining - Time.deltaTime, 0, AvatarState.maxCooldown);
					}
				}
			}
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);
			switch ((ItemEvents)data.commandId)
			{
				case ItemEvents.activationReq:
					if (!_luteActive)
					{
						if(AvatarState.CooldownRemaining <= 0)
						{
							_luteActive = true;
							AvatarState.CooldownRemaining = AvatarState.maxCooldown;

							this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.activate);
							GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
							StartCoroutine(LuteRoutine());
						}
						else
						{
							_RecheckCooldown();
						}
					}
					break;
				case ItemEvents.deactivationReq:
					if (_luteActive)
					{
						this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.deactivate);

						_luteActive = false;
						damageTrigger.enabled = false;
						// Stopping coroutines ends both the window timer and any wave that is
						// still growing.
						StopAllCoroutines();
					}
					break;
				case ItemEvents.launchAttack:
					if (_luteActive)
					{
						StartCoroutine(SoundWaveRoutine());
					}
					break;
			}
		}

		protected override void OnResyncRequest()
		{
			base.OnResyncRequest();
			if (_luteActive)
			{
				this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.activate);
			}
		}

		private bool DamageTrigger_DamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
		{
			// Only a human owner and positive damage produce the hit effect, which plays on the
			// owner's controller at the receiver's position.
			if (_ownerState.player.character.RoomPlayer.IsHuman() && damage > 0)
			{
				GameFxManager.PlayFxData data = new GameFxManager.PlayFxData(_ownerState.Id, new UnityEngine.Vector3[2]);
				data.data[0] = damageReceiver.transform.position;
				data.data[1] = -damageReceiver.transform.up;
				// The damage shown is the rounded product of base damage and multiplier; for
				// example, 4 * 1.5 gives 6.
				data.dmgData = new GameFxManager.DamageFxData { dmgType = (int)damageTrigger.damageType, damage = Mathf.RoundToInt(damageTrigger.damage * damageTrigger.damageMultiplier) };
				GameManagers.Fx.PlayOnController(_ownerState, (int)hit, data, out _);
			}
			return false;
		}

		IEnumerator SoundWaveRoutine()
		{
			damageTrigger.damage = (int)_config.damage;
			// Clamping at zero keeps a negative modifier from making the damage negative.
			damageTrigger.damageMultiplier = Mathf.Max(0, AvatarState.ModifierStack.GetResource(ModifierStack.ModifiableParameters.AbilityDamageMultiplier));
			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.r_launchFx);

			// The launch effect event goes out one frame before the collider starts growing.
			yield return null;

			damageTriggerCollider.radius = 0.1f;
			damageTriggerCollider.enabled = true;
			damageTrigger.enabled = true;

			// The radius grows by shockWaveSpeed units per second from 0.1, so the defaults of 4
			// and 5 take about 1.2 s.
			while (damageTriggerCollider.radius < _config.shocKRadius)
			{
				damageTriggerCollider.radius += _config.shockWaveSpeed * Time.deltaTime;
				yield return null;
			}

			damageTriggerCollider.enabled = false;
			damageTrigger.enabled = false;
		}

		IEnumerator LuteRoutine()
		{
			yield return new WaitForSeconds(_config.duration);

			// The window ends here without touching the damage trigger, so a wave that was already
			// launched keeps growing.
			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.deactivate);
			_luteActive = false;
		}

	}
}
