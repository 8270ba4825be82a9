/*
 * Mirrors the slider's value into the handle text and plays a sound on each change. Start shows
 * the initial value without a sound.
 */
using TalviNix;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class UISlider : MonoBehaviour
	{
	    public SoundManager.UIEvent soundEvent = SoundManager.UIEvent.ContinuousAction;

		public Text handleText;
		public bool progressText;
		private Slider _slider;

		private void Awake()
		{
			_slider = GetComponent<Slider>();
			if (_slider)
			{
				_slider.onValueChanged.AddListener(OnValueChanged);
			}
		}

		private void Start()
		{
			if (_slider)
			{
				_UpdateValue(_slider.value);
			}
		}

		public void OnValueChanged(float value)
		{
			_UpdateValue(value);
			SoundManager.Play(soundEvent);
		}

		private void _UpdateValue(float value)
		{
			if (handleText)
			{
				if (progressText)
				{
					// With progressText set, a value of 3 and a max of 10 show "3/10".
					handleText.text = string.Format("{0}/{1}", value, _slider.maxValue);
				}
				else
				{
					handleText.text = value.ToString();
				}
			}
		}
	}
}
