/*
 * Rule asset that offers its table only when the match outcome fits result; subclasses add
 * conditions by overriding _IsValid and calling the base check first.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	[CreateAssetMenu(fileName = "LootPolicyRule", menuName = "TalviNix/Inventory/LootPolicyRule")]
	public class LootPolicyRule : ScriptableObject
	{
		[System.Serializable]
		public enum Result
		{
			Any,
			Victory,
			Loss
		}

		public Result result;
		public ItemDispatchTable table;
		
		public virtual ItemDispatchTable GetItemTable()
		{
			return _IsValid() ? table : null;
		}

		protected virtual bool _IsValid()
		{
			bool conditionIsMet = false;

			int winningTeam = GameManagers.Match.Mode.GetWinningTeam();

			// Both lookups search local human players: one on the winning team, the other on any
			// other team.
			IGameRoomPlayer victoryPlayer = GameManagers.Room.FindLocalPlayer((p) => p.TeamId == winningTeam && p.IsHuman());
			IGameRoomPlayer lossPlayer = GameManagers.Room.FindLocalPlayer((p) => p.TeamId != winningTeam && p.IsHuman());

			switch(result)
			{
				case Result.Loss:
				{
					// Loss needs a local human on a losing team and none on the winning team, so a
					// room with local humans on both sides satisfies only Victory and Any.
					if(lossPlayer != null && victoryPlayer == null)
					{
						conditionIsMet = true;
					}
					break;
				}
				case Result.Victory:
				{
					if(victoryPlayer != null)
					{
						conditionIsMet = true;
					}
					break;
				}
				case Result.Any:
				{
					// Any only requires some local human player, whatever the team.
					if(GameManagers.Room.FindLocalPlayer((p) => p.IsHuman()) != null)
					{
						conditionIsMet = true;
					}
					break;
				}
			}

			return conditionIsMet;
		}
	}
}
