/*
 * Row that edits one integer custom parameter through a whole-number slider from 0 to the step
 * count. Slider positions map linearly onto the MinValue to MaxValue range, and each change writes
 * the truncated result and snaps the slider back to match it.
 */
using UnityEngine;
using UnityEngine.UI;
using TalviNix.CustomParameters;

namespace TalviNix.UI
{
	public class CustomParamEntryInt : MonoBehaviour, ICustomParamEntry
	{
		private int _sliderSteps = 1;
		private int _stepValue   = 1;

		[Header("Reference")]
		public Text paramName;
		public Text paramValue;
		public Slider slider;

		private SerialisedModifiableInt modifiableInt;

		public void InitialiseEntry(ISerialisedModifiableParam serialisedModifiableParam)
		{
			slider.wholeNumbers   = true;

			modifiableInt    = (SerialisedModifiableInt)serialisedModifiableParam;
			paramName.text   = modifiableInt.FieldNameTag;
			paramValue.text  = modifiableInt.Value.ToString("00");

			// Unlike the float row there is no extra position: min 0, max 10 and increment 2 give
			// 5 steps.
			_sliderSteps     = Mathf.CeilToInt((modifiableInt.MaxValue - modifiableInt.MinValue) / modifiableInt.Increment);
			slider.minValue  = 0;
			slider.maxValue  = _sliderSteps;
			slider.value     = GetSliderValue();

			slider.onValueChanged.AddListener(OnSliderEvent);

			// maxValue equals _sliderSteps, so this is 1.
			_stepValue       = (int)slider.maxValue / _sliderSteps;

			gameObject.SetActive(true);
		}

		private int GetSliderValue()
		{
			return Mathf.RoundToInt(Mathf.Lerp(slider.minValue, slider.maxValue, Mathf.InverseLerp(modifiableInt.MinValue, modifiableInt.MaxValue, modifiableInt.Value)));
		}

		public void OnBtnValueChange(int direction)
		{
			// Buttons move one slider unit, clamped, and call the handler directly.
			slider.value = Mathf.Clamp(slider.value + direction, slider.minValue, slider.maxValue);

			OnSliderEvent(slider.value);
		}

		public void OnSliderEvent(float sliderValue)
		{
			// The interpolated value is truncated, so 7.9 becomes 7; re-deriving the slider
			// afterwards keeps it on the stored value.
			modifiableInt.Value = (int)Mathf.Lerp(modifiableInt.MinValue, modifiableInt.MaxValue, Mathf.InverseLerp(slider.minValue, slider.maxValue, sliderValue));

			slider.value        = GetSliderValue();
			paramValue.text     = modifiableInt.Value.ToString("00");
		}

		public void DestroyThis()
		{
			Destroy(gameObject);
		}

		public Selectable GetSelectable()
		{
			return slider;
		}
	}
}
