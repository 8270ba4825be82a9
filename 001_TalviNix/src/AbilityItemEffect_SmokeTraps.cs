/*
 * Runs the smoke-trap ability on the effect side. An activation request, taken only when idle and
 * off cooldown, resets the cooldown, raises "ClassAbilityStart", tells the item to activate and
 * starts a timer that sends deactivate after the configured duration. While active, each
 * place-bomb request spawns bombActor at bombFirePoint through the actor manager, owned by this
 * avatar. A deactivation request ends it early. Update counts down the cooldown only while bombs
 * are inactive, and a resync request re-sends activate while active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
	public class AbilityItemEffect_SmokeTraps : AbilityItemEffect
	{
		public Transform bombFirePoint;
		public PrefabAssetReference bombActor;
		/// <summary>
		/// activationReq, deactivationReq and placeBombReq arrive from AbilityItem_SmokeTraps;
		/// activate and deactivate are sent back to it.
		/// </summary>
		public enum ItemEvents
		{
			activationReq = 0,
			deactivationReq = 1,
			activate = 2,
			deactivate = 3,
			placeBombReq = 4
		}

		private AbilityItemParams_SmokeTraps _config;
		private bool _bombsActive;


		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);
			_config = (AbilityItemParams_SmokeTraps)_parameters;
			owner.maxCooldown = _config.cooldown;
			this.AvatarState.CooldownRemaining = this.AvatarState.maxCooldown;
		}

		void Update()
		{
			// check cooldown
			if (AvatarState == null || !AvatarState.isMaster)
			{
				return;
			}

			if(GameManagers.Match == null || GameManagers.Match.GetState() != MatchManager.State.PLAY || _ownerState.CurrentState == AvatarState.State.Dead)
			{
				return;
			}

			if (!_bombsActive)
			{
				AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining-Time.deltaTime, 0, AvatarState.maxCooldown);
			}
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);

			if (data.commandId == (int)ItemEvents.activationReq && !_bombsActive) 
			{
				if( this.AvatarState.CooldownRemaining <= 0 )
				{
					AvatarState.CooldownRemaining = AvatarState.maxCooldown;
					_bombsActive = true;
					GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));

					this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.activate, null);
					StartCoroutine(SmokeBombRoutine());
				}
				else
				{
					_RecheckCooldown();
				}

			}
			else if( data.commandId == (int)ItemEvents.deactivationReq && _bombsActive ) 
			{
				this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.deactivate, null);
				_bombsActive = false;
				// Cancels SmokeBombRoutine so its timer cannot send a second deactivate later.
				StopAllCoroutines();
			}
			else if(data.commandId == (int)ItemEvents.placeBombReq && _bombsActive && _bombsActive)
			{
				
					// The bomb takes this object's rotation, not the fire point's.
					GameManagers.Actors.Spawn(_ownerState.Id, bombActor.GetPrefab(), this.bombFirePoint.position, this.transform.rotation, null);
				
			}
		}

		protected override void OnResyncRequest()
		{
			base.OnResyncRequest();

			if (_bombsActive)
			{
				this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.activate);
			}
		}

		IEnumerator SmokeBombRoutine()
		{
			yield return new WaitForSeconds(_config.duration);
			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.deactivate);
			_bombsActive = false;
		} 
	}
}
