/*
 * Grants a modifier unconditionally to avatars of one configured faction: as soon as the listener
 * is registered with an avatar, it adds the modifier and raises a level-1 level-up event.
 */
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.LevelUp
{
	[CreateAssetMenu(
		fileName = "LevelUpCondition_AlwaysFaction",
		menuName = "TalviNix/Config/Game/LevelUp/Always")]
	public class LevelUpCondition_AlwaysFaction : LevelUpCondition {
		
		[Header("Conditions")]
		public int maxActivationCount = 1;

		public PlayerFaction faction;
		public DataAssetReference modifier;

		public override LevelUpConditionListener CreateListener(int id) {
			return new ListenerAutoActivate(this, id);
        }

		public override bool IsValid(AvatarState state)
		{
			return faction == state.player.character.RoomPlayer.Faction;
		}

		public class ListenerAutoActivate : LevelUpConditionListener
		{
			private int _id;
			private int _activationCount;

			/// <summary>
			/// No progress is tracked, so there is nothing to re-send on a resync request.
			/// </summary>
			public override void ResyncState()
			{
				//pass
			}
			
			private LevelUpCondition_AlwaysFaction _conditionParams;

			public ListenerAutoActivate(LevelUpCondition_AlwaysFaction levelUpConditionAlways, int id) : base(levelUpConditionAlways)
			{
				_id = id;
				_conditionParams = levelUpConditionAlways;
			}

			public override void RegisterAvatarState(AvatarState state)
			{
                state.ModifierStack.AddModifier(_conditionParams.modifier.name, state.Id);
				_conditionParams._TriggerLevelUpEvent(state, _id, 1);
			}

			/// <summary>
			/// Nothing was subscribed at registration, so there is nothing to undo here, and the
			/// added modifier stays on the stack.
			/// </summary>
			public override void UnregisterAvatarState(AvatarState state)
			{
				//pass
			}

			public override int GetConditionId()
			{
				return _id;
			}
		}
	}
}
