/*
 * Generic help category that pages through a set of GameObjects with a slider. Awake sets the
 * slider range to 1..page count. Start hides every page and shows the one matching the slider.
 * OnChangeHelpPage swaps the visible page whenever the slider changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TalviNix
{
	public abstract class HelpMenuCategory<T> : PreviewSubMenu<T> where T : HelpMenuCategory<T>
	{
		public Slider pageSlider;
		public GameObject[] pages;
		GameObject _currPage;

		protected override void Awake()
		{
			base.Awake();
			_currPage = null;
			pageSlider.minValue = 1;
			pageSlider.maxValue = pages.Length;
		}

		private void Start()
		{
			// Ocultamos paginas...
			foreach (var p in pages)
				p.SetActive(false);

			// Abrimos segun valor del control deslizante...
			OnChangeHelpPage();
		}

		public void OnChangeHelpPage()
		{
			// The slider is 1-based and fractional values are floored. Example: 2.7 becomes index
			// 1, the second page.
			var idx = Mathf.FloorToInt(pageSlider.value) - 1;
			// An index past the last page is ignored, and the current page stays visible.
			if (pages.Length <= idx)
				return;

			// Cerramos pagina anterior...
			if (_currPage)
				_currPage.SetActive(false);

			// Mostramos nueva...
			_currPage = pages[idx];
			_currPage.SetActive(true);
		}
	}
}
