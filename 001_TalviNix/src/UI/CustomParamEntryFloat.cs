/*
 * Row that edits one float custom parameter through a whole-number slider. The slider runs from 0
 * to a step count, and values map linearly between that range and the parameter's MinValue to
 * MaxValue. Each change writes the parameter and then snaps the slider back to the position of the
 * stored value.
 */
using UnityEngine;
using UnityEngine.UI;
using TalviNix.CustomParameters;

namespace TalviNix.UI
{
	public class CustomParamEntryFloat : MonoBehaviour, ICustomParamEntry
	{
		private int _sliderSteps  = 1;
		private float _stepValue  = 0.1f;

		[Header("Reference")]
		public Text paramName;
		public Text paramValue;
		public Slider slider;

		private SerialisedModifiableFloat modifiableFloat;

		public void InitialiseEntry(ISerialisedModifiableParam serialisedModifiableParam)
		{
			slider.wholeNumbers    = true;

			modifiableFloat  = (SerialisedModifiableFloat)serialisedModifiableParam;
			paramName.text   = modifiableFloat.FieldNameTag;
			paramValue.text  = modifiableFloat.Value.ToString("00.00");

			// The step count adds one position: min 0, max 1 and increment 0.1 give ceil(1 + 10) =
			// 11, so the slider spans 0 to 11.
			_sliderSteps     = Mathf.CeilToInt(1f + (modifiableFloat.MaxValue - modifiableFloat.MinValue) / modifiableFloat.Increment);
			slider.minValue  = 0f;
			slider.maxValue  = _sliderSteps;
			slider.value     = GetSliderValue();

			slider.onValueChanged.AddListener(OnSliderEvent);

			// maxValue was just set to _sliderSteps, so this ratio comes out as 1.
			_stepValue       = slider.maxValue / _sliderSteps;

			gameObject.SetActive(true);
		}

		private int GetSliderValue()
		{
			return Mathf.RoundToInt(Mathf.Lerp(slider.minValue, slider.maxValue, Mathf.InverseLerp(modifiableFloat.MinValue, modifiableFloat.MaxValue, modifiableFloat.Value)));
		}

		public void OnBtnValueChange(int direction)
		{
			// Buttons move one slider unit, clamped to the range, and call the handler directly.
			slider.value = Mathf.Clamp(slider.value + direction, slider.minValue, slider.maxValue);

			OnSliderEvent(slider.value);
		}

		public void OnSliderEvent(float sliderValue)
		{
			// Slider position maps back to the parameter range, so 11 of 11 gives MaxValue and 0
			// gives MinValue; the slider is then re-derived from the stored value.
			modifiableFloat.Value = Mathf.Lerp(modifiableFloat.MinValue, modifiableFloat.MaxValue, Mathf.InverseLerp(slider.minValue, slider.maxValue, sliderValue));

			slider.value          = GetSliderValue();
			paramValue.text       = modifiableFloat.Value.ToString("00.00");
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
