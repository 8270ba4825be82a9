/*
 * Binds the controls tab's sliders and on/off flag objects to the shared GameSettings values.
 * Setup pushes the stored values into the widgets, the slider listeners write each change back and
 * refresh its label, and the toggle methods flip a stored bool and show its flag object to match.
 * Slider values and listeners are set only on the first Setup, tracked by _slidersHooked.
 */
using TalviNix.UI;

using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class ControlsSettingsTabSettings : ControllerSettingsMenuTab
	{
		[Header("Keyboard and mouse")]
		public Slider mouseSensibilitySlider;
		public Text mouseSliderValueText;
		public TMPro.TextMeshProUGUI mouseSliderValueTextTPro;

		[Header("Controller")]
		public Slider joySensibilitySlider;
		public Text joySliderValueText;
		
		public TMPro.TextMeshProUGUI joySliderValueTextTPro;

		public Slider joyVibrationSlider;
		public Text joySliderVibrationValueText;
		
		public GameObject useXInputFlag;
		public GameObject invertYInThirdPersonFlag;

		[Header("General")] 
		public GameObject preferThirdPersonView;

		/// <summary>
		/// Set once the first Setup has wired the sliders, so later Setup calls re-sync only the
		/// flag objects and never add listeners a second time.
		/// </summary>
		private bool _slidersHooked;
		
		public override void Setup(int tabIdx)
		{
			base.Setup(tabIdx);
			// Each flag object is shown when its bool setting is true; null references are
			// skipped, so the tab works without them.
			if (useXInputFlag != null)
			{
				useXInputFlag.gameObject.SetActive(PlatformManager.Instance.GameSettings.useXInput.Value);
			}
			
			if (invertYInThirdPersonFlag != null)
			{
				invertYInThirdPersonFlag.gameObject.SetActive(PlatformManager.Instance.GameSettings.invertVertical.Value);
			}
			
			if (preferThirdPersonView != null)
			{
				preferThirdPersonView.gameObject.SetActive(PlatformManager.Instance.GameSettings.preferThirdPersonSinglePlayer.Value);
			}
			
			base.Setup(tabIdx);
			if (!_slidersHooked)
			{
				var platformManager = PlatformManager.Instance;
				if (mouseSensibilitySlider != null)
				{
					// The value is set before AddListener, so loading the stored setting does not
					// fire _OnMouseSliderValue and write the same value straight back.
					mouseSensibilitySlider.value = platformManager.GameSettings.mouseSensitivityLevel.Value;
					if (mouseSliderValueText)
					{
						// Labels use one decimal place, so a value of 3 shows as "3.0".
						mouseSliderValueText.text = mouseSensibilitySlider.value.ToString("0.0");
					}
					if (mouseSliderValueTextTPro)
					{
						mouseSliderValueTextTPro.text = mouseSensibilitySlider.value.ToString("0.0");
					}

					mouseSensibilitySlider.onValueChanged.AddListener(_OnMouseSliderValue);
				}
				
				if (joySensibilitySlider != null)
				{
					joySensibilitySlider.value = platformManager.GameSettings.joySensitivityLevel.Value;
					if (joySliderValueText)
					{
						joySliderValueText.text = joySensibilitySlider.value.ToString("0.0");
					}
					if (joySliderValueTextTPro)
					{
						joySliderValueTextTPro.text = joySensibilitySlider.value.ToString("0.0");
					}

					joySensibilitySlider.onValueChanged.AddListener(_OnJoySliderValue);
				}

				if (joyVibrationSlider != null)
				{
					// The range is fixed here to 0..1 before the stored level is assigned, so the
					// slider clamps that level into this range whatever range the prefab set.
					joyVibrationSlider.minValue = 0.0f;
					joyVibrationSlider.maxValue = 1.0f;
					joyVibrationSlider.value = platformManager.GameSettings.vibrationLevel.Value;
					if (joySliderVibrationValueText)
					{
						joySliderVibrationValueText.text = joyVibrationSlider.value.ToString("0.0");
					}

					joyVibrationSlider.onValueChanged.AddListener(_OnJoyVibrationValue);
				}

				_slidersHooked = true;
			}
		}
		
		/// <summary>
		/// Writes the new sensitivity into the settings at once, with no separate apply step, then
		/// mirrors it in whichever labels exist.
		/// </summary>
		private void _OnMouseSliderValue(float value)
		{
			PlatformManager.Instance.GameSettings.mouseSensitivityLevel.Value = value;
			if (mouseSliderValueText)
			{
				mouseSliderValueText.text = mouseSensibilitySlider.value.ToString("0.0");
			}
			if (mouseSliderValueTextTPro)
			{
				mouseSliderValueTextTPro.text = mouseSensibilitySlider.value.ToString("0.0");
			}
		}

		private void _OnJoySliderValue(float value)
		{
			PlatformManager.Instance.GameSettings.joySensitivityLevel.Value = value;
			if (joySliderValueText)
			{
				joySliderValueText.text = joySensibilitySlider.value.ToString("0.0");
			}
			if (joySliderValueTextTPro)
			{
				joySliderValueTextTPro.text = joySensibilitySlider.value.ToString("0.0");
			}
		}

		private void _OnJoyVibrationValue(float value)
		{
			PlatformManager.Instance.GameSettings.vibrationLevel.Value = value;
			if (joySliderVibrationValueText)
			{
				joySliderVibrationValueText.text = joyVibrationSlider.value.ToString("0.0");
			}
		}

		/// <summary>
		/// Each of the three toggles reads the stored bool, stores its negation, then shows or
		/// hides its flag object from the new stored value, so the widget and the setting stay in
		/// step.
		/// </summary>
		public void OnToggleXInput()
		{
			bool status = PlatformManager.Instance.GameSettings.useXInput.Value;
			PlatformManager.Instance.GameSettings.useXInput.Value = !status;
			useXInputFlag.gameObject.SetActive(PlatformManager.Instance.GameSettings.useXInput.Value);
		}
		
		public void OnInvertY()
		{
			bool status = PlatformManager.Instance.GameSettings.invertVertical.Value;
			PlatformManager.Instance.GameSettings.invertVertical.Value = !status;
			invertYInThirdPersonFlag.gameObject.SetActive(PlatformManager.Instance.GameSettings.invertVertical.Value);
		}
		
		public void OnPreferThirdPerson()
		{
			bool status = PlatformManager.Instance.GameSettings.preferThirdPersonSinglePlayer.Value;
			PlatformManager.Instance.GameSettings.preferThirdPersonSinglePlayer.Value = !status;
			preferThirdPersonView.gameObject.SetActive(PlatformManager.Instance.GameSettings.preferThirdPersonSinglePlayer.Value);
		}
	}
}
