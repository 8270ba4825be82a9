using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Inventory
{
	#region Inventory

	#region Interfaces

	/// <summary>
	/// Holds item stacks keyed by ItemInfo. Added and removed callbacks receive the Item and an
	/// int.
	/// </summary>
	public interface IItemContainer
	{
		bool IsPersistent();

		GameObject GetOwner();
		/// <summary>
		/// Returns an int for the add. CopyItemsToContainer documents the same kind of return as
		/// the actual amount moved.
		/// </summary>
		int AddItems(ItemInfo itemInfo, int quantity = 1);
		int RemoveItems(ItemInfo itemInfo, int quantity = 1);

		/// <summary>
		/// Remove and add items from this container to another
		/// </summary>
		/// <param name="otherContainer">Other container</param>
		/// <param name="itemInfo">Asset data of the item to transfer</param>
		/// <param name="quanity">Optional. If specified, only up to 'quantity' items will be affected. Default: All</param>
		/// <returns>The actual amount of transfered items</returns>
		int CopyItemsToContainer( IItemContainer otherContainer, ItemInfo itemInfo, int quanity = -1);

		Item GetItem(ItemInfo itemInfo);
		T GetItem<T>(ItemInfo itemInfo) where T : Item;
		List<Item> GetCategoryItems(ItemCategoryInfo categoryInfo);
		List<T> GetItems<T>() where T : Item;

		/// <summary>
		/// Each remove call should pass the same delegates that were added, or those delegates stay
		/// registered.
		/// </summary>
		void AddItemCallbacks(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback);
		void RemoveItemCallbacks(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback);

		/// <summary>
		/// These overloads filter callbacks by item info type: by generic argument or by a runtime
		/// Type.
		/// </summary>
		void AddItemCallbacks<T>(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback ) where T: ItemInfo;
		void RemoveItemCallbacks<T>(Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback) where T : ItemInfo;
		void AddItemCallbacks(Type infoType, Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback);
		void RemoveItemCallbacks(Type infoType, Action<Item, int> itemAddedCallback, Action<Item, int> itemRemovedCallback);

		/// <summary>
		/// Returns the container to its initial contents.
		/// </summary>
		void Reset();
	}

    #endregion Interfaces

    #endregion Inventory
}
