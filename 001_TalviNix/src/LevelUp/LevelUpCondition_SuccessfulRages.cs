/*
 * Counts successful rage, combo and teamwork actions by an avatar of the configured faction.
 * Whenever the per-step threshold in ragesForActivation is reached, it grants a modifier, up to
 * maxActivationCount times. The listener routes all three events into one handler, so any mix of
 * them adds to the same counter. It subscribes on registration and removes all three subscriptions
 * on unregistration.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.LevelUp
{
    [CreateAssetMenu(
		fileName = "LevelUpCondition_SuccessfulRages",
		menuName = "TalviNix/Config/Game/LevelUp/SuccessfulRages")]
	public class LevelUpCondition_SuccessfulRages : LevelUpCondition {
		
			[Header("Conditions")]
			public int maxActivationCount = 1;
			public PlayerFaction faction;
			public int[] ragesForActivation;

			[Header("Action")]
			public DataAssetReference modifier;

			public override LevelUpConditionListener CreateListener(int id) {
                return new RageListener(this, id);
            }

			public override bool IsValid(AvatarState state)
			{
				return faction == state.player.character.RoomPlayer.Faction;
			}

			public class RageListener : LevelUpConditionListener
			{
				private int _successfulRages;
				private int _activationsCount;
				private int _id;
				private LevelUpCondition_SuccessfulRages _conditions;
				private AvatarState _state;
				private IGameRoomPlayer _player;
				private Events.LevelUpEventData _eventData;

				public RageListener(LevelUpCondition_SuccessfulRages conditions, int id) :
					base(conditions)
				{
					_id = id;
					_conditions = conditions;
				}

				public override void RegisterAvatarState(AvatarState state)
				{
					_player = state.player.character.RoomPlayer;
					_state = state;
					// All three events share the _SuccessfulRage handler. One rage, one combo and
					// one teamwork success together count as three toward the threshold.
					GameManagers.Events.RegisterCallback("RageAbilitySuccessCounter", _SuccessfulRage);
					GameManagers.Events.RegisterCallback("ComboSuccess", _SuccessfulRage);
					GameManagers.Events.RegisterCallback("TeamworkSuccess", _SuccessfulRage);
				}

				public override void ResyncState()
				{
					// Re-sends the reached activation count flagged as a resync, but only when the
					// condition is visible and has fired at least once.
					if (_conditions.visible && _activationsCount > 0)
					{
						_conditions._TriggerLevelUpEvent(_state, _id, _activationsCount, true);
					}
				}

				public override void UnregisterAvatarState(AvatarState state)
				{
					if (GameManagers.Events)
					{
						GameManagers.Events.UnregisterCallback("RageAbilitySuccessCounter", _SuccessfulRage);
						GameManagers.Events.UnregisterCallback("ComboSuccess", _SuccessfulRage);
						GameManagers.Events.UnregisterCallback("TeamworkSuccess", _SuccessfulRage);
					}
				}

				private void _SuccessfulRage(IEventData data)
				{
					if (_activationsCount >= _conditions.maxActivationCount)
						return;
					
					var dot = data as Events.EventData;
					// Events for other players are ignored. The comparison is by reference to the
					// player captured at registration.
					if (dot.player != _player)
						return;

					_successfulRages++;
					if (_successfulRages >= _conditions.ragesForActivation[_activationsCount])
					{
						_successfulRages = 0;
						_activationsCount++;
						_state.ModifierStack.AddModifier(_conditions.modifier.name, _state.Id);
						_conditions._TriggerLevelUpEvent(_state, _id, _activationsCount);
					}
				}

				public override int GetConditionId()
				{
					return _id;
				}
			}
		}
}
