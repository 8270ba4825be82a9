/*
 * Stores the configured maps and decides which scenes can be offered. The indexers return a map's
 * shallow copy when one exists. GetRandomMaps matches scene names against maps, the player's arena
 * cards and enabledForSelection. The numbers it returns are indices into
 * SceneManager.Instance.gameScenes, not into maps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.CustomParameters;
using TalviNix.Inventory;
using TalviNix.Assets;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "GameMapList", menuName = "TalviNix/Config/Game/GameMapList")]
	public class GameMapList : ScriptableObject
	{
		[Header("Map List")]
		[SerializeField] protected GameMap[] maps;

		public int Length
		{
			get { return maps.Length; }
		}

		public GameMap this[string name]
		{
			get
			{
				// Uses an exact, case-sensitive name match and takes the first hit; the result is
				// null when no map has that name.
				var result = Array.Find(maps, m => m.name.Equals(name));
				return result == null ? result : result.GetShallowCopy() as GameMap ?? result;
			}
		}

		public GameMap this[int index]
		{
			get { return maps[index].GetShallowCopy() as GameMap ?? maps[index]; }
		}

		/// <summary>
		/// With no scenes it returns null. With one or two scenes it returns every eligible index
		/// in scene order, unshuffled, ignoring mapCount and excludedMapSceneIdx; only that branch
		/// also counts additionalMaps as owned.
		/// </summary>
		public int[] GetRandomMaps(int mapCount, int excludedMapSceneIdx = -1, List<ArenaCardInfo> additionalMaps = null)
		{
			List<int> usedMapIndices = null;
			List<ItemArenaCard> availableMaps = GameManagers.Inventory.GetUserItems().GetItems<ItemArenaCard>();

			if (SceneManager.Instance.gameScenes.Count == 0)
				return null;

			//in case we don't have enough arenas, just use what we have
			if (SceneManager.Instance.gameScenes.Count <= 2)
			{
				usedMapIndices = new List<int>();
				for (int i = 0; i < SceneManager.Instance.gameScenes.Count; ++i)
				{
					GameMap gameMap = this[SceneManager.Instance.gameScenes[i]];
					if (gameMap != null && (availableMaps.Find(a => ((ArenaCardInfo)a.info).mapName.Equals(gameMap.name)) != null || additionalMaps != null && additionalMaps.Find(a => a.mapName.Equals(gameMap.name)) != null))
					{
						if (gameMap.GetShallowCopy() != null)
						{
							if (((GameMap)gameMap.GetShallowCopy()).enabledForSelection)
							{
								usedMapIndices.Add(i);
							}
						}
						else if (gameMap.enabledForSelection)
						{
							usedMapIndices.Add(i);
						}
					}
				}

				return usedMapIndices.ToArray();
			}

			//filter out maps which are not in inventory
			//keep in mind that in case we don't have enough maps - we should try to include the excludedMapSceneIdx map
			usedMapIndices = new List<int>();
			for (int i = 0; i < SceneManager.Instance.gameScenes.Count; ++i)
			{
				GameMap gameMap = this[SceneManager.Instance.gameScenes[i]];
				if (gameMap != null && availableMaps.Find(a => ((ArenaCardInfo)a.info).mapName == gameMap.name) != null)
				{
					if (gameMap.GetShallowCopy() != null)
					{
						if (((GameMap)gameMap.GetShallowCopy()).enabledForSelection)
						{
							usedMapIndices.Add(i);
						}
					}
					else if (gameMap.enabledForSelection)
					{
						usedMapIndices.Add(i);
					}
				}
			}
			// The excluded scene is dropped only when there are more candidates than requested.
			// Example: candidates [0,2,3,4] with mapCount 3 and excluded 2 give [0,3,4]. With
			// candidates [0,2,3], scene 2 stays and all three come back in random order.
			if (usedMapIndices.Count > mapCount)
				usedMapIndices.Remove(excludedMapSceneIdx);

			List<int> shuffledUsedMapIndices = new List<int>();
			// Draws without replacement and stops early when the candidates run out, so the result
			// may hold fewer than mapCount indices.
			for (int i = 0; i < mapCount; ++i)
			{
				if (usedMapIndices.Count == 0)
					break;

				int itemIdx = usedMapIndices[UnityEngine.Random.Range(0, usedMapIndices.Count)];
				shuffledUsedMapIndices.Add(itemIdx);
				usedMapIndices.Remove(itemIdx);
			}

			return shuffledUsedMapIndices.ToArray();
		}
	}
}
