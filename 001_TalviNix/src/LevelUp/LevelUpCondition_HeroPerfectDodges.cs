/*
 * Counts perfect evades by a hero-faction avatar and grants a modifier each time the per-step
 * dodge threshold is reached, up to maxActivationCount times. Each listener subscribes to
 * "PlayerPerfectEvade" on registration, keeps only events for its own player, and unsubscribes on
 * unregistration. ResyncState re-sends the reached activation count when the condition is visible
 * and has fired at least once.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.LevelUp
{
	[CreateAssetMenu(
		fileName = "LevelUpCondition_HeroPerfectDodges",
		menuName = "TalviNix/Config/Game/LevelUp/HeroPerfectDodges")]
	public class LevelUpCondition_HeroPerfectDodges : LevelUpCondition
    {
        [Header("Conditions")]
        public int maxActivationCount = 1;
        public int[] dodgesPerActivation;

		[Header("Action")]
		public DataAssetReference modifier;

		public override LevelUpConditionListener CreateListener(int id) {
			return new DodgesListener(this, id);
        }

		public override bool IsValid(AvatarState state)
		{
			// The faction is fixed to HERO here rather than configured per asset.
			return PlayerFaction.HERO == state.player.character.RoomPlayer.Faction;
		}

		public class DodgesListener : LevelUpConditionListener
		{
			private int _successfulDodges;
			private int _activationsCount;
			private int _id;
			private LevelUpCondition_HeroPerfectDodges _conditions;
			private AvatarState _state;
			private IGameRoomPlayer _player;

			public DodgesListener(LevelUpCondition_HeroPerfectDodges conditions, int id) : 
				base(conditions)
			{
				_id = id;
				_conditions = conditions;
			}
			
			public override void ResyncState()
			{
				if (_conditions.visible && _activationsCount > 0)
				{
					_conditions._TriggerLevelUpEvent(_state, _id, _activationsCount, true);
				}
			}

			public override void RegisterAvatarState(AvatarState state)
			{
				_player = state.player.character.RoomPlayer;
				_state = state;
                GameManagers.Events.RegisterCallback("PlayerPerfectEvade", _OnPerfectDodge);
			}

            public override void UnregisterAvatarState(AvatarState state)
			{
                if (GameManagers.Events)
				{
					GameManagers.Events.UnregisterCallback("PlayerPerfectEvade", _OnPerfectDodge);
				}
			}

			private void _OnPerfectDodge(IEventData data)
			{
				// Once the cap is reached, further dodges are ignored and the counter stops
				// advancing.
				if (_activationsCount >= _conditions.maxActivationCount)
					return;
				
				var dot = data as Events.EventData;
				if (dot.player != _player)
					return;

                _successfulDodges++;
                // The threshold is looked up by the number of activations so far. With
                // dodgesPerActivation {2, 4}, two dodges give activation 1, the counter resets,
                // and four more dodges give activation 2.
                if (_successfulDodges >= _conditions.dodgesPerActivation[_activationsCount])
                {
                    _successfulDodges = 0;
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
