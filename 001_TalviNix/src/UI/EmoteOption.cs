/*
 * One emote button: Setup stores its index together with the emote's text and icon, and the button
 * handler passes that index to the OnSelect subscribers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace TalviNix.UI
{
	public class EmoteOption : MonoBehaviour
	{
		public Action<int> OnSelect;

		public Image image;
		public LocalizedText localizedText;
		public Button button;

		private int _idx;

		public void OnButtonEmoteSelect()
		{
			OnSelect?.Invoke(_idx);
		}

		public void Setup(EmoteData emoteData, int idx)
		{
			_idx                   = idx;
			localizedText.localizedStringID = emoteData.localisedString;
			image.sprite           = emoteData.icon;
		}
	}
}
