/*
 * Asks how many local players share a couch, from 1 up to a caller-given maximum, and passes the
 * chosen count to the callback given to Show when OnNext runs. Show stores its arguments in
 * statics before opening the menu, and OnActivate builds the slider from them. The slider listener
 * added in OnActivate is removed again in OnDeactivate.
 */
using TalviNix.UI;

using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix
{
	public class CouchJoinMenu : SimpleMenu<CouchJoinMenu>
	{
		[Header("References")]
		public GameObject hostBg;

		public GameObject joinBg;
		public Text joinedCountText;
		public Text couchMinText;
		public Text couchMaxText;
		public Slider couchSlider;

		/// <summary>
		/// Static, so the last chosen size carries over to the next opening; the start value -1 is
		/// clamped up to 1 on the first activation.
		/// </summary>
		private static int _couchSize = -1;
		private static bool _hosting;
		private static int _maxCouchSize;
		private static bool _resetMode;

		private Action<int> _OnNextAction;

		internal static void Show(int maxCouchSize, Action<int> couchFindCallback, bool hosting, bool resetModeWHenClosed = true)
		{
			_resetMode = resetModeWHenClosed;
			_hosting = hosting;
			_maxCouchSize = maxCouchSize;
			SimpleMenu<CouchJoinMenu>.Show();
			// Cleared before adding, so only the callback from the latest Show is invoked.
			Menu<CouchJoinMenu>.Instance._OnNextAction = null;
			Menu<CouchJoinMenu>.Instance._OnNextAction += couchFindCallback;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			hostBg.SetActive(_hosting);
			joinBg.SetActive(!_hosting);
			couchMinText.text = "1";
			couchMaxText.text = _maxCouchSize.ToString();
			_couchSize = Mathf.Clamp(_couchSize, 1, _maxCouchSize);

			couchSlider.minValue = 1.0f;
			couchSlider.maxValue = _maxCouchSize;
			couchSlider.wholeNumbers = true;
			couchSlider.onValueChanged.AddListener(OnSliderValue);
			couchSlider.value = _couchSize;
			UpdateText();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			couchSlider.onValueChanged.RemoveListener(OnSliderValue);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			// Backing out returns to GameStateMenu and clears the active network invite only when
			// Show was called with resetModeWHenClosed true.
			if (_resetMode)
			{
				GameStateMenu.Activate();
				PlatformManager.Instance.Network.ClearActiveInvite();
			}
		}

		private void OnSliderValue(float value)
		{
			_couchSize = (int)value;
			UpdateText();
		}

		private void UpdateText()
		{
			joinedCountText.text = String.Format("{0}/{1}", _couchSize, _maxCouchSize);
		}

		public void OnNext()
		{
			_OnNextAction?.Invoke(_couchSize);
		}
	}
}
