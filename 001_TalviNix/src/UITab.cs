/*
 * Tab bar in which each item has an image that swaps sprites and an optional page. Only the
 * current item shows its selected sprite and active page. Start resets all sprites and selects the
 * first tab.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	[RequireComponent(typeof(RectTransform))]
	public class UITab : MonoBehaviour
	{
		[System.Serializable]
		public class TabItem
		{
			public Image targetImage;
			public Sprite unselectedSprite;
			public Sprite selectedSprite;

			public GameObject itemPage;
		}

		public TabItem[] items;

		private TabItem _currItem;

		/// <summary>
		/// index must be a valid position in items. The previous item is restored first, then the
		/// new one is highlighted and its page shown.
		/// </summary>
		public void SetCurrTab(int index)
		{
			if (_currItem != null)
			{
				_currItem.targetImage.sprite = _currItem.unselectedSprite;
				if (_currItem.itemPage != null)
				{
					_currItem.itemPage.SetActive(false);
				}
			}
			_currItem = items[index];
			_currItem.targetImage.sprite = _currItem.selectedSprite;
			if (_currItem.itemPage != null)
			{
				_currItem.itemPage.SetActive(true);
			}
		}

		private void Awake()
		{
			_currItem = null;
		}

		private void Start()
		{
			_currItem = null;

			foreach (var i in items)
			{
				i.targetImage.sprite = i.unselectedSprite;
			}
			if (items.Length > 0)
			{
				SetCurrTab(0);
			}
		}
	}
}
