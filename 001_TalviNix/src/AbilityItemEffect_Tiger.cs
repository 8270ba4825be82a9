/*
 * Runs the tiger-summoning ability on the effect side. A spawn command, taken only when off
 * cooldown and no tiger is alive, resets the cooldown, raises "ClassAbilityStart" and starts a
 * coroutine. That coroutine activates the MinionSpawner on this object, reports rTigerActive and
 * waits until the spawner has no minions. _tigerIsAlive pauses the cooldown in Update, blocks new
 * spawns and makes _KillTIger act only once. A kill command, or a "GEnc" string event naming far
 * or boss teleportation, kills the tiger and reports rTigerInactive. OnDestroy removes the
 * callback registered in Setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
	public class AbilityItemEffect_Tiger : AbilityItemEffect
	{
		public enum ItemEvents
		{
			spawnTiger = 0,
			killTiger = 1,
			rTigerActive = 2,
			rTigerInactive = 3
		}

		/// <summary>
		/// Set while a tiger is out; the cooldown only counts down while it is false.
		/// </summary>
		private bool _tigerIsAlive = false;
		/// <summary>
		/// Filled by the spawner's OnMinionAdded; the teleportation handler needs it non-null
		/// before it kills.
		/// </summary>
		private TigerMinion _tigerMinion;
		private MinionSpawner _tigerSpawner;

		private AbilityItemParams_Tiger _config;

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

			if (!_tigerIsAlive)
			{
				AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining-Time.deltaTime, 0, AvatarState.maxCooldown);
			}
		}

		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup(owner, itemId, paramsKey);
			// The MinionSpawner must sit on the same GameObject as this effect.
			_tigerSpawner = base.gameObject.GetComponent<MinionSpawner>();
			_tigerSpawner.ColorableColor = _ownerState.player.character.RoomPlayer.Description.color;

            _config = _parameters as AbilityItemParams_Tiger;
            AbilityItemParams_Tiger config = _parameters as AbilityItemParams_Tiger;
			this.AvatarState.maxCooldown = config.cooldown;
			this.AvatarState.CooldownRemaining = this.AvatarState.maxCooldown;

			_tigerSpawner.OnMinionAdded += _OnTigerAdded;
			GameManagers.Events.RegisterCallback("GEnc", _OnEncounterStart);
		}

		void _OnTigerAdded(BaseMinion tiger)
		{
			_tigerMinion = tiger as TigerMinion;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GameManagers.Events?.UnregisterCallback("GEnc", _OnEncounterStart);
		}

		private void _OnEncounterStart(IEventData data)
		{
			StringEventData e;
			if ((e = (data as StringEventData)) != null)
			{
				if (e.value.Equals("FarTeleportation") || e.value.Equals("BossTeleportation"))
				{
					if (_tigerIsAlive && _tigerMinion != null)
					{
						_KillTIger();
					}
				}
			}

		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);

			if (data.commandId == (int)ItemEvents.killTiger)
			{
				_KillTIger();
			}
			else if (data.commandId == (int)ItemEvents.spawnTiger)
			{
				// Cooldown is checked before the alive flag, so a spawn request during cooldown
				// always reaches _RecheckCooldown.
				if (this.AvatarState.CooldownRemaining > 0)
				{
					_RecheckCooldown();
					return;
				}

				if (_tigerIsAlive)
				{
					return;
				}
                
                this.AvatarState.CooldownRemaining = this.AvatarState.maxCooldown;
                GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
                // StartCoroutine runs SpawnTigerRoutine up to its first yield at once, so the
                // spawner is already active and rTigerActive already sent when this returns.
                StartCoroutine(SpawnTigerRoutine());
                _tigerIsAlive = true;
                
			}
		}
		private void _KillTIger()
		{
			if (!_tigerIsAlive)
			{
				return;
			}

			_tigerIsAlive = false;
			_tigerSpawner.KillMinions();
			// Ends SpawnTigerRoutine so it does not send rTigerInactive a second time.
			StopAllCoroutines();
			this.AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.rTigerInactive, null);
		}

		IEnumerator SpawnTigerRoutine()
		{
			_tigerSpawner.owner = AvatarState.Id;
			_tigerSpawner.Activate(AvatarState.player, false);
			_tigerIsAlive = true;

			AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.rTigerActive, null);

			yield return null;

			// wait until tiger is dead
			yield return new WaitUntil(() => _tigerSpawner.GetMinionCount() <= 0);

			AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.rTigerInactive, null);
			// Reached when the tiger dies on its own; from here Update resumes the cooldown
			// countdown.
			_tigerIsAlive = false;
		}
	}
}
