/*
 * Runs the sibling ItemDispatcher every time platform storage reports that the inventory has
 * loaded, doing nothing when no dispatcher is attached.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	public class ItemPreownedAddon : MonoBehaviour
	{
		private void Awake()
		{
			// The handler is subscribed here and removed in OnDestroy.
			GameManagers.Platform.Storage.OnInventoryLoaded += _OnInventoryLoaded;
		}

		private void OnDestroy()
		{
			GameManagers.Platform.Storage.OnInventoryLoaded -= _OnInventoryLoaded;
		}

		private void _OnInventoryLoaded()
		{
			ItemDispatcher dispatcher = GetComponent<ItemDispatcher>();
			if(dispatcher)
			{
				dispatcher.Run();
			}
		}
	}
}
