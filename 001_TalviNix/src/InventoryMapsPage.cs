/*
 * Lists the arena maps from an item category as item panels, greying those the user does not own.
 * Setup loads the category items, and the first highlight builds the panels once; later highlights
 * do nothing.
 */
using TalviNix.Inventory;
using TalviNix.Assets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class InventoryMapsPage : UIMenuTabPage
	{
		public GameObject itemPrefab;
		public ItemCategoryInfo arenaItemCategoryInfo;
		public RectTransform mapsParentPanel;

		List<InventoryItemPanel> _items;

		List<ItemInfo> _arenaItems;

		// Store the state of the objects to avoid instantiating
		// every time the player requests to rotate the item set.
		bool _mapsCreated;

		public override void Setup(int tabIdx)
		{
			base.Setup(tabIdx);

			_arenaItems = GameManagers.Inventory.Database.GetCategoryItems(arenaItemCategoryInfo);
		}

		public override void SetHighlight(bool hlState)
		{
			base.SetHighlight(hlState);
			if (hlState)
			{
				_Refresh();
			}
		}

		/// <summary>
		/// _mapsCreated is set before the loop, so ownership changes after the first build are not
		/// shown. The prefab is activated while cloning so the copies start active, then hidden
		/// again. Items that are not ArenaCardInfo, or whose map SceneManager does not have, are
		/// skipped, as is every item when SceneManager is absent.
		/// </summary>
		void _Refresh()
		{
			if (_mapsCreated)
			{
				return;
			}
			_mapsCreated = true;

			itemPrefab.gameObject.SetActive(true);
			
			foreach (var itemInfo in _arenaItems)
			{
				ArenaCardInfo arenaCardInfo = itemInfo as ArenaCardInfo;

				if(arenaCardInfo == null
					|| SceneManager.Instance == null
					|| !SceneManager.Instance.HasGameMap(arenaCardInfo.mapName))
                {
                    continue;
                }
				InventoryItemPanel panel = Instantiate(itemPrefab, mapsParentPanel, false).GetComponent<InventoryItemPanel>();
				panel.title.SetLocalizedId(itemInfo.localizedName);
				panel.description.gameObject.SetActive(false);
				panel.icon.sprite = itemInfo.icon;
				if (GameManagers.Inventory.GetUserItems().GetItem(itemInfo) == null)
				{
					panel.MarkInactive();
				}
			}

			itemPrefab.gameObject.SetActive(false);
		}
	}
}
