/*
 * Master-side boss regeneration: triggering it fills a heal pool from the boss's max HP, and a
 * coroutine pays the pool out in ticks. Each tick raises HitPoints and a HealDelivered event,
 * until the pool is empty or the boss leaves the Alive state. Damage events matched to the boss's
 * player drain the pool, and a resync request sends r_start again while the pool is active.
 * Healing is capped by phase: full max HP before the upgrade, and max HP times upgradeAtPercentage
 * after it.
 */
using System.Collections;
using UnityEngine;
using static TalviNix.Events;

namespace TalviNix
{
	public class BossGadgetEffect_Regen : BossGadgetEffect_Base
	{
		private BossGadgetParams_Regen	_regenConfig;
		private Coroutine				_regenRoutine;
		private float					_hpHealPool;
		private float					_hpToHeal;
		private float					_tickTimer;
		private float					_healTick;

		public override bool IsUnderUse
		{
			get {
				return _hpHealPool > 0f;
			}
			protected set { }
		}
		public override bool CanBeUsed {
			get {
				// Also refuses at full health, so the pool is never filled when nothing could be
				// healed.
				return base.CanBeUsed && !IsUnderUse && _bAS.MaxHitPoints > _bAS.HitPoints;
			}
		}
		
		public override void Setup( AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);

			_regenConfig = (BossGadgetParams_Regen)_parameters;

			if( GameManagers.Events && owner.isMaster)
			{
				GameManagers.Events.RegisterCallback( "AttackDamage", _OnAttackDamage);
				GameManagers.Events.RegisterCallback( "ResReq", _OnResyncReq);
			}
		}

		private void _OnResyncReq(IEventData obj)
		{
			if( IsUnderUse)
			{
				AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_start);
			}
		}

		protected override void OnDestroy()
		{
			if( GameManagers.Events && AvatarState.isMaster)
			{
				GameManagers.Events.UnregisterCallback( "AttackDamage", _OnAttackDamage);
				GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
			}

			base.OnDestroy();
		}

		private void _OnAttackDamage( IEventData data)
		{
			if( _hpHealPool <= 0f)
			{
				return;
			}

			var hitData = data as DamageEventData;
			if (hitData != null && hitData.player != null && hitData.player.Equals( AvatarState.player))
			{

				// HealLost reports at most what the pool still held. The pool shrinks by damage
				// times healDamageDeacayRatio and may go below zero, which ends the loops.
				GameManagers.Events.Trigger( "HealLost", HealEventData.Create( AvatarState.player.character.RoomPlayer, Mathf.Min( _hpHealPool, hitData.damage)));
				_hpHealPool -= _regenConfig.healDamageDeacayRatio * hitData.damage;
			}
		}

		public override void TriggerEffect()
		{
			base.TriggerEffect();

			// Ensures that only one routine writes the shared pool and timer fields.
			if( _regenRoutine != null)
				StopCoroutine( _regenRoutine);
			
			_regenRoutine = StartCoroutine( _bAS.Upgraded ? RegenRoutineUpgraded() : RegenRoutine());
		}

		private IEnumerator RegenRoutine()
		{
			// For example, 1000 max HP, upgradeAtPercentage 0.5 and hpRegenRatio 0.4 give a 200 HP
			// pool.
			_hpToHeal = Mathf.Min( _regenConfig.hpRegenRatio * (_bAS.MaxHitPoints - _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage), _bAS.MaxHitPoints);
			// _tickTimer is not cleared here, so time left over from an earlier run counts toward
			// the first tick.
			_hpHealPool = _hpToHeal;
			AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_start);

			yield return null;
			

			while (_hpHealPool > 0f && !_bAS.Upgraded && _bAS.CurrentState == AvatarState.State.Alive)
			{
				if (_tickTimer >= _regenConfig.healOverTimeTickDelay)
				{
					// A tick heals the amount earned over the elapsed _tickTimer, at a rate of
					// pool/hpRegenTime per second, never more than the pool still holds.
					_healTick = Mathf.Min(_hpToHeal / _regenConfig.hpRegenTime * _tickTimer, _hpHealPool);
					// For example, a 200 HP pool with hpRegenTime 10 heals 20 HP per second. With
					// a 0.5 delay and _tickTimer at 0.52, the tick is 10.4 and 0.02 carries into
					// the next tick.
					_tickTimer -= _regenConfig.healOverTimeTickDelay;

					// The whole tick is taken from the pool even when the missing HP is smaller,
					// so healing cut by the cap still uses up the pool.
					_hpHealPool -= _healTick;

					GameManagers.Events.Trigger( "HealDelivered", HealEventData.Create( AvatarState.player.character.RoomPlayer, Mathf.Min( _healTick, _bAS.MaxHitPoints - _bAS.HitPoints)));

					float plusHeal = Mathf.Min(_healTick, _bAS.MaxHitPoints - _bAS.HitPoints);
					_bAS.HitPoints += plusHeal;

					if (((int) plusHeal) > 0 && !_ownerState.player.character.RoomPlayer.IsHuman())
						AvatarState.TriggerItemEffectEvent(itemId, (int)GadgetActions.r_refresh, new IntEventData((int) plusHeal));
				}
				yield return null;
				_tickTimer += Time.deltaTime;
			}

			// A boss that upgrades during regeneration falls through to this loop and keeps
			// draining the same pool, now under the upgraded cap.
			while (_hpHealPool > 0f && _bAS.Upgraded && _bAS.CurrentState == AvatarState.State.Alive)
			{
				if (_tickTimer >= _regenConfig.healOverTimeTickDelay)
				{
					_healTick = Mathf.Min(_hpToHeal / _regenConfig.hpRegenTime * _tickTimer, _hpHealPool);
					_tickTimer -= _regenConfig.healOverTimeTickDelay;

					_hpHealPool -= _healTick;

					// With 1000 max HP and upgradeAtPercentage 0.5 the cap is 500, so at 490 HP a
					// 10.4 tick adds only 10.
					GameManagers.Events.Trigger( "HealDelivered", HealEventData.Create( AvatarState.player.character.RoomPlayer, Mathf.Min( _healTick, _bAS.MaxHitPoints*_bossParams.upgradeAtPercentage - _bAS.HitPoints)));

					float plusHeal = Mathf.Min(_healTick, _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage - _bAS.HitPoints);
					_bAS.HitPoints += plusHeal;
					
					if( ((int) plusHeal) > 0 &&
						!_ownerState.player.character.RoomPlayer.IsBot())
						AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_refresh, new IntEventData( (int) plusHeal));
				}
				yield return null;
				_tickTimer += Time.deltaTime;
			}
			// r_stop marks the end however the loop exits, including leaving Idle.
			_hpHealPool = 0f;
			AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_stop);
		}

		private IEnumerator RegenRoutineUpgraded()
		{
			// For example, 1000 max HP, upgradeAtPercentage 0.5 and hpRegenRatioUpgraded 0.3 give
			// 150 HP, never more than the 500 HP cap.
			_hpToHeal = Mathf.Min( _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage * _regenConfig.hpRegenRatioUpgraded, _bAS.MaxHitPoints*_bossParams.upgradeAtPercentage);
			_hpHealPool = _hpToHeal;
			AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_start);
			yield return null;

			while (_hpHealPool > 0f && _bAS.Upgraded && _bAS.CurrentState == AvatarState.State.Alive)
			{
				if (_tickTimer >= _regenConfig.healOverTimeTickDelay)
				{
					_healTick = Mathf.Min(_hpToHeal / _regenConfig.hpRegenTime * _tickTimer, _hpHealPool);
					_tickTimer -= _regenConfig.healOverTimeTickDelay;

					_hpHealPool -= _healTick;

					GameManagers.Events.Trigger( "HealDelivered", HealEventData.Create( AvatarState.player.character.RoomPlayer, Mathf.Min( _healTick, _bAS.MaxHitPoints*_bossParams.upgradeAtPercentage - _bAS.HitPoints)));

					float plusHeal = Mathf.Min(_healTick, _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage - _bAS.HitPoints);
					_bAS.HitPoints += plusHeal;
					
					if( ((int) plusHeal) > 0 &&
					    !_ownerState.player.character.RoomPlayer.IsBot())
						AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_refresh, new IntEventData( (int) plusHeal));
				}
				yield return null;
				_tickTimer += Time.deltaTime;
			}
			_hpHealPool = 0f;
			AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_stop);
		}
	}
}
