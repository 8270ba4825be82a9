/*
 * Runs the surfboard ability's timing on the effect side. A start request, taken only when idle
 * and off cooldown, resets the cooldown, sends startSurf to the item, raises "ClassAbilityStart"
 * and starts a timer that sends stopSurf after the configured duration. A stop request ends it
 * early, sets nonRageDamageTakenMultiplier back to 1 and cancels the timer. Update pauses the
 * cooldown countdown while surfing, and a resync request re-sends startSurf while active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.Utils;

namespace TalviNix
{
	public class AbilityItemEffect_Surfboard : AbilityItemEffect
	{
		public enum ItemEvents
		{
			startSurfReq = 0,
			stopSurfReq = 1,
			startSurf = 2,
			stopSurf = 3
		}
		/// <summary>
		/// Gates both start and stop requests, so repeats of either are ignored.
		/// </summary>
		private bool _surfboardActive;
		private AbilityItemParams_Surfboard _config;
		private HeroBehaviour_SurfboardEvade _heroBehaviour_Surfboard;
		private SurferHeroGeometry _surfGeo;
		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);
            _config = (AbilityItemParams_Surfboard)this._parameters;
			_surfGeo = owner.avatar.Geometry as SurferHeroGeometry;
            this.AvatarState.maxCooldown = _config.cooldown;
			this.AvatarState.CooldownRemaining = this.AvatarState.maxCooldown;

			// The as cast leaves this null when the avatar has no HeroBehaviour_SurfboardEvade.
			_heroBehaviour_Surfboard = this.AvatarState.avatar.GetBehaviour(typeof(HeroBehaviour_SurfboardEvade)) as HeroBehaviour_SurfboardEvade;
		}

		void Update()
		{
			// check cooldown
			if (AvatarState == null || !AvatarState.isMaster)
			{
				return;
			}

			if (GameManagers.Match == null || GameManagers.Match.GetState() != MatchManager.State.PLAY || _ownerState.CurrentState == AvatarState.State.Dead)
			{
				return;
			}

			if (!_surfboardActive)
			{
				AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining-Time.deltaTime, 0, AvatarState.maxCooldown);
			}
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);

			if (data.commandId == (int)ItemEvents.startSurfReq && !_surfboardActive)
			{
				if (this.AvatarState.CooldownRemaining <= 0)
				{
					AvatarState.CooldownRemaining = AvatarState.maxCooldown;
					_surfboardActive = true;
					this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.startSurf);

					GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));

					StartCoroutine(SurfBoardRoutine());
				}
				else
				{
					_RecheckCooldown();
				}
			}
			else if(data.commandId == (int)ItemEvents.stopSurfReq && _surfboardActive)
			{
				this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.stopSurf);

				_surfboardActive = false;
				((HeroAvatarState)AvatarState).nonRageDamageTakenMultiplier = 1f;
				// Cancels SurfBoardRoutine so it cannot send a second stopSurf.
				StopAllCoroutines();
			}

		}

		protected override void OnResyncRequest()
		{
			base.OnResyncRequest();

			if (_surfboardActive)
			{
				this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.startSurf);
			}
		}

	    IEnumerator SurfBoardRoutine()
		{
			// Waits _config.duration seconds, in scaled time.
			yield return new WaitForSeconds(_config.duration);

			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.stopSurf);
			_surfboardActive = false;
		}
	}
}
