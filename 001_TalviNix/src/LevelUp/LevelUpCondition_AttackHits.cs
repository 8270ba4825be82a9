/*
 * Counts damaging hits dealt by an avatar of the configured faction and grants a modifier each
 * time a per-step hit threshold is reached, up to maxActivationCount times. CreateListener first
 * builds a set from allowedDamageTypes so IsValidDamage can test a hit's damage type by hashing.
 * Each listener subscribes to "AttackHit" for its avatar and unsubscribes on unregistration.
 */
using System.Collections.Generic;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.LevelUp
{
	[CreateAssetMenu(
		fileName = "LevelUpCondition_AttackHits",
		menuName = "TalviNix/Config/Game/LevelUp/AttackHits")]
	public class LevelUpCondition_AttackHits : LevelUpCondition
	{

		[Header("Conditions")]
		public int maxActivationCount = 1;
		public PlayerFaction faction;
		public int[] hitsPerActivation;
		public List<DamageType> allowedDamageTypes;

		[Header("Action")]
		public DataAssetReference modifier;

		[System.NonSerialized]
		private HashSet<DamageType> _damageTypes;
		
		public override LevelUpConditionListener CreateListener(int id)
		{
			// The set is built once per asset and shared by all of its listeners. IsValidDamage
			// relies on CreateListener having run first.
			if (_damageTypes == null)
			{
				_damageTypes = new HashSet<DamageType>();
				for (int i = allowedDamageTypes.Count-1; i >= 0; i--)
				{
					_damageTypes.Add(allowedDamageTypes[i]);
				}	
			}
			
			return new AttackHitsListener(this, id);
		}

		public override bool IsValid(AvatarState state)
		{
			return faction == state.player.character.RoomPlayer.Faction;
		}

		public bool IsValidDamage(DamageType damageType)
		{
			return _damageTypes.Contains(damageType);
		}

		public class AttackHitsListener : LevelUpConditionListener
		{
			private int _successfulHits;
			private int _activationsCount;
			private int _id;
			private LevelUpCondition_AttackHits _conditions;
			private AvatarState _state;
			private IGameRoomPlayer _player;

			public AttackHitsListener(LevelUpCondition_AttackHits conditions, int id) :
				base(conditions)
			{
				_id = id;
				_conditions = conditions;
			}

			public override void ResyncState()
			{
				// Re-sends the reached activation count flagged as a resync, but only if the
				// condition is visible and has fired at least once.
				if (_conditions.visible && _activationsCount > 0)
				{
					_conditions._TriggerLevelUpEvent(_state, _id, _activationsCount, true);
				}
			}

			public override void RegisterAvatarState(AvatarState state)
			{
				_player = state.player.character.RoomPlayer;
				_state = state;
				GameManagers.Events.RegisterCallback("AttackHit", _OnAttackHit);
			}

			public override void UnregisterAvatarState(AvatarState state)
			{
				if (GameManagers.Events)
				{
					GameManagers.Events.UnregisterCallback("AttackHit", _OnAttackHit);
				}
			}

			private void _OnAttackHit(IEventData data)
			{
				if (_activationsCount >= _conditions.maxActivationCount)
					return;

				var dot = data as Events.DamageEventData;
				if (dot == null)
					return;

				// All avatars share the same global event, so only hits whose trigger belongs to
				// this listener's own avatar are counted.
				if (dot.trigger.OwnerAvatarState == null || dot.trigger.OwnerAvatarState != _state)
					return;

				if (_conditions.IsValidDamage(dot.trigger.damageType))
				{
					_successfulHits++;
					// Thresholds apply per step. With hitsPerActivation {3, 5}, the third valid
					// hit grants activation 1 and the counter resets, then five more hits grant
					// activation 2.
					if (_successfulHits >= _conditions.hitsPerActivation[_activationsCount])
					{
						_successfulHits = 0;
						_activationsCount++;
						_state.ModifierStack.AddModifier(_conditions.modifier.name, _state.Id);
						_conditions._TriggerLevelUpEvent(_state, _id, _activationsCount);
					}
				}
			}

			public override int GetConditionId()
			{
				return _id;
			}
		}
	}
}
