/*
 * Runs the skeleton-summoning ability on the avatar's master side. A spawn command is taken only
 * when the ability is idle and the cooldown has run out. It resets the cooldown, raises
 * "ClassAbilityStart" and starts two coroutines: one keeps the MinionSpawner refilled up to the
 * configured maximum, the other ends the ability after the configured duration. A kill command or
 * the expiry clears the active flag, deactivates the spawner, kills all minions and sends
 * abilityInactive back to the item. Update counts the cooldown down only while the ability is
 * idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
	public class AbilityItemEffect_Skeletons : AbilityItemEffect
	{
		/// <summary>
		/// Command ids come from AbilityItem_Skeletons and effect-event ids are sent back to it;
		/// the integer values travel in commandId and TriggerItemEffectEvent, so both classes must
		/// agree on them.
		/// </summary>
		public enum ItemEvents
		{
			spawnSkeletons = 0,
			killSkeletons = 1,
			abilityActive = 2,
			abilityInactive = 3
		}

		public GameObject skeletonPrefab;
		public MinionSpawner skeletonSpawner = null;
		private AbilityItemParams_Skeletons _config;
		/// <summary>
		/// True from an accepted spawn command until kill or expiry; while true, the cooldown
		/// countdown in Update is frozen and the refill loop keeps running.
		/// </summary>
		private bool _abilityActive = false;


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

			if (!_abilityActive)
			{
				// Example: with 3 s left and a 0.02 s frame, 2.98 s remains; the clamp stops at 0,
				// which is what the spawn check of CooldownRemaining > 0 waits for.
				AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining-Time.deltaTime, 0, AvatarState.maxCooldown);
			}
		}

		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);
    
     
            // The asset behind paramsKey must be an AbilityItemParams_Skeletons; with the as cast,
            // any other type leaves _config null.
            _config = _parameters as AbilityItemParams_Skeletons;
			this.AvatarState.maxCooldown = _config.cooldown;

			this.skeletonSpawner.owner = owner.Id; //assign before anything else happens
			// Starting the cooldown full means the ability cannot be used until maxCooldown
			// seconds of live play have passed.
			this.AvatarState.CooldownRemaining = this.AvatarState.maxCooldown;
		}




		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);

			if (data.commandId == (int)ItemEvents.spawnSkeletons && !_abilityActive)
			{
				// Still cooling down: _RecheckCooldown is called and nothing starts.
				if (this.AvatarState.CooldownRemaining > 0)
				{
					_RecheckCooldown();
					return;
				}

				AvatarState.CooldownRemaining = AvatarState.maxCooldown;
				_abilityActive = true;

				GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));

				StartCoroutine(SpawnSkeletonsRoutine());
				StartCoroutine(AbilityExpireRoutine());
				return;
			}
			if (data.commandId == (int)ItemEvents.killSkeletons && _abilityActive)
			{
				_abilityActive = false;
				StopAllCoroutines();
				skeletonSpawner.Deactivate(AvatarState.player);
				KillAllMinions();
				AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityInactive, null);
			}
		}

		IEnumerator SpawnSkeletonsRoutine()
		{
			skeletonSpawner.owner = AvatarState.Id;
			skeletonSpawner.maxMinionCount = _config.maxSkeletons;
			skeletonSpawner.ColorableColor = AvatarState.player.character.RoomPlayer.Description.color;

			skeletonSpawner.Activate(_ownerState.player, false);
			AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityActive, null);

			yield return null;

			while(_abilityActive)
			{
				skeletonSpawner.Activate(_ownerState.player, false);
				// Parks the loop while the spawner is full, then waits respawnDelay before
				// activating it again. Example: with maxSkeletons 3 and one killed, the count
				// drops to 2 and after 1 s, the default delay, the spawner refills.
				yield return new WaitUntil(() => skeletonSpawner.GetMinionCount() < _config.maxSkeletons);
				yield return new WaitForSeconds(_config.respawnDelay);
			}
			AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityInactive, null);
			KillAllMinions();
			skeletonSpawner.Deactivate(AvatarState.player);
			yield return null;
		}

		IEnumerator AbilityExpireRoutine()
		{
			yield return new WaitForSeconds(_config.duration);
			_abilityActive = false;
			skeletonSpawner.Deactivate(AvatarState.player);
			AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.abilityInactive, null);
			KillAllMinions();
			// Stopping all coroutines also ends the refill loop in SpawnSkeletonsRoutine.
			StopAllCoroutines();
		}

		void KillAllMinions()
		{
			skeletonSpawner.KillMinions();
		}

	}
}
