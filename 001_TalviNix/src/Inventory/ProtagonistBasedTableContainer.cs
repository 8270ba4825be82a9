/*
 * Chooses a loot table from the avatar played by the single-player protagonist, returning null
 * while the component is disabled.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	public class ProtagonistBasedTableContainer : DynamicItemTableContainer
	{

		[System.Serializable]
		public class ItemTableOverride
		{
			public int avatarId;
			public ItemDispatchTable table;
		}

		public ItemTableOverride[] itemTables;

		public override ItemDispatchTable GetTable()
		{
			if(!enabled)
			{
				return null;
			}

			// Outside a single-player mode the default table is returned; inside one, a missing
			// protagonist or character gives null instead.
			ISinglePlayerMode mode = GameManagers.Match.Mode as ISinglePlayerMode;
			if (mode != null)
			{
				IGameRoomPlayer protagonist = mode.GetProtagonist();
				if (protagonist == null)
				{
					return null;
				}

				IPlayerCharacter playerCharacter = GameManagers.Characters.GetPlayerCharacter(protagonist);
				if (playerCharacter == null)
				{
					return null;
				}

				// The search runs backwards, so when several overrides share an avatarId the last
				// one wins; no match falls back to table.
				for (int i = itemTables.Length - 1; i >= 0; i--)
				{
					if (itemTables[i].avatarId == playerCharacter.Description.avatarId)
					{
						return itemTables[i].table;
					}
				}
			}

			return table;
		}
	}
}
