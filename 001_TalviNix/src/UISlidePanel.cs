/*
 * Uses a slider to show exactly one page from pages. The slider runs from 1 to the page count, and
 * each value picks a page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class UISlidePanel : MonoBehaviour
	{
		public Slider pageSlider;
		public GameObject[] pages;

		private GameObject _currPage;

		protected void Awake()
		{
			_currPage = null;
			pageSlider.minValue = 1;
			pageSlider.maxValue = pages.Length;
		}

		private void OnDisable()
		{
			pageSlider.onValueChanged.RemoveListener(OnValueChanged);
			if (_currPage)
			{
				_currPage.SetActive(false);
				_currPage = null;
			}
		}

		/// <summary>
		/// Hides every page, then selects page 1. OnValueChanged is also called directly in case
		/// the slider already held 1 and raised no change event.
		/// </summary>
		private void OnEnable()
		{
			foreach (var page in pages)
			{
				page.SetActive(false);
			}
			pageSlider.onValueChanged.AddListener(OnValueChanged);
			pageSlider.value = 1;
			OnValueChanged(1);
		}

		public void OnValueChanged(float value)
		{
			// The value is floored and shifted to a zero-based index, so 2.7 selects the second
			// page. Out-of-range values leave the current page showing.
			var pageIndex = Mathf.FloorToInt(value) - 1;
			if (pageIndex < 0 || pages.Length <= pageIndex)
			{
				return;
			}
			if (pages[pageIndex] != _currPage)
			{
				if (_currPage)
				{
					_currPage.SetActive(false);
					_currPage = null;
				}

				_currPage = pages[pageIndex];
				_currPage.SetActive(true);
			}
		}
	}
}
