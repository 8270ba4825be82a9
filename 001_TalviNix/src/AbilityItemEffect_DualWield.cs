/*
 * Master-side dual-wield ability. It counts the cooldown down each frame and accepts a sword
 * request only when the cooldown is at zero and no sword is active. On an accepted request it
 * restarts the cooldown, broadcasts swordActivate and runs a timed routine. The routine adds the
 * configured damageMultiplierAdditive to the owner's melee weapon effect for the configured
 * duration, then removes it. An early end request removes the bonus itself and stops the routine,
 * so the bonus is taken off once per activation.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class AbilityItemEffect_DualWield : AbilityItemEffect
	{
		// Events
		public enum ItemEvents {
			swordReq = 0,
			swordActivate = 1,
			swordEndReq = 2,
			swordDeactivate = 3
		}

		// Internal data
		private bool						_swordActive;
		private AbilityItemParams_DualWield _config;

		private void Update()
		{
			if (AvatarState == null || !AvatarState.isMaster) return;
			else
			{

				if (GameManagers.Match == null || GameManagers.Match.GetState() != MatchManager.State.PLAY || _ownerState.CurrentState == AvatarState.State.Dead) return;

				// The cooldown counts down only while the sword is inactive and the match is in
				// play, and the cooldown is reset when the sword starts.
				if (!_swordActive)
					AvatarState.CooldownRemaining = Mathf.Clamp( AvatarState.CooldownRemaining - Time.deltaTime, 0f, AvatarState.maxCooldown);
			}
		}

		public override void Setup( AvatarState owner, int itemId, string paramsKey) {
			base.Setup(owner, itemId, paramsKey);

			_config = _parameters as AbilityItemParams_DualWield;
			// The ability begins on a full cooldown, so it is not ready as soon as it is set up.
			AvatarState.maxCooldown = _config.cooldown;
			AvatarState.CooldownRemaining = AvatarState.maxCooldown;
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);

			// Activate sword
			if (data.commandId == (int)ItemEvents.swordReq) {
				// Check Cooldown
				if (AvatarState.CooldownRemaining <= 0 && !_swordActive) {
					AvatarState.CooldownRemaining = AvatarState.maxCooldown;
					AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.swordActivate);
					StartCoroutine( SwordRoutine());
					GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
					// The routine's body up to its first yield runs inside StartCoroutine, so the
					// damage bonus is already applied before this flag is set.
					_swordActive = true;
				}
				else {
					_RecheckCooldown();
				}
			}
			// End sword
			else if (data.commandId == (int)ItemEvents.swordEndReq && _swordActive) {
				AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.swordDeactivate);
				// The bonus is removed here and every coroutine is then stopped, so SwordRoutine
				// cannot subtract it again. For example, a multiplier of 1.0 raised to 2.2 by the
				// default 1.2 would otherwise end at -0.2.
				_swordActive = false;

				((HeroWeaponEffect_Melee)_ownerState.ItemEffects[_ownerState.avatar.Weapon.id]).DamageMultiplier
						-= _config.damageMultiplierAdditive;

				// Stop until sword activated again
				StopAllCoroutines();
			}
		}

		protected override void OnResyncRequest()
		{
			base.OnResyncRequest();

			// Sends the activation again so that clients which resynchronise see a sword that is
			// already active.
			if (_swordActive)
				AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.swordActivate);
		}

		private IEnumerator SwordRoutine()
		{
			((HeroWeaponEffect_Melee)_ownerState.ItemEffects[_ownerState.avatar.Weapon.id]).DamageMultiplier
					+= _config.damageMultiplierAdditive;

			// The bonus lasts _config.duration seconds unless an end request stops this routine
			// first.
			yield return new WaitForSeconds(_config.duration);

			AvatarState.TriggerItemEffectEvent(itemId, (int)ItemEvents.swordDeactivate);
			_swordActive = false;

			((HeroWeaponEffect_Melee)_ownerState.ItemEffects[_ownerState.avatar.Weapon.id]).DamageMultiplier
					-= _config.damageMultiplierAdditive;
		}
	}
}
