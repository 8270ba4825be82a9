/*
 * Edits a numeric privacy key through a row of digit inputs and hands the resulting number to the
 * callback given to ShowAsPrompt or ShowAsSettings when OnConfirm runs. The static _openAsPrompt
 * chooses the joining or hosting background, and it decides whether joinPrivacyKey or
 * hostPrivacyKey fills the digits on activation.
 */
using TalviNix;
using TalviNix.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class GamePrivacyMenu : SimpleMenu<GamePrivacyMenu>
	{
		[Header("References")]
		public PasswordDigitInput[] digitInputs;

		public GameObject joinBg;
		public GameObject hostBg;

		private static bool _openAsPrompt;

		private Action<int> _OnConfirm;

		public int CurrentPassword
		{
			get
			{
				int pass = 0;
				for (int i = 0; i < digitInputs.Length; i++)
				{
					// Input i is worth 10^i, so digitInputs[0] is the ones digit: digits 3, 2, 1
					// give 3 + 20 + 100 = 123.
					pass += (int)(Mathf.Pow(10, i) * digitInputs[i].Value);
				}

				return pass;
			}
			set
			{
				if (value < 0)
				{
					// Negative values become 0, which sets every digit to zero.
					CurrentPassword = 0;
				}
				else
				{
					int remaining = value;
					for (int i = 0; i < digitInputs.Length; i++)
					{
						// Takes digits from the lowest up; digits beyond the number of inputs are
						// dropped, so 1234 written into three inputs stores 4, 3, 2 and reads back
						// as 234.
						digitInputs[i].Value = remaining % 10;
						remaining = remaining / 10;
					}
				}
			}
		}

		public static void ShowAsPrompt(Action<int> OnKeyConfirm)
		{
			_openAsPrompt = true;
			Show();
			Menu<GamePrivacyMenu>.Instance._OnConfirm = null;
			Menu<GamePrivacyMenu>.Instance._OnConfirm += OnKeyConfirm;
		}

		public static void ShowAsSettings(Action<int> OnKeyConfirm)
		{
			_openAsPrompt = false;
			Show();
			Menu<GamePrivacyMenu>.Instance._OnConfirm = null;
			Menu<GamePrivacyMenu>.Instance._OnConfirm += OnKeyConfirm;
		}

		public override void OnActivate()
		{
			base.OnActivate();

			joinBg.gameObject.SetActive(_openAsPrompt);
			hostBg.gameObject.SetActive(!_openAsPrompt);

			if (_openAsPrompt)
			{
				CurrentPassword = PlatformManager.Instance.GameSettings.joinPrivacyKey.Value;
			}
			else
			{
				CurrentPassword = PlatformManager.Instance.GameSettings.hostPrivacyKey.Value;
			}
		}

		protected override void Awake()
		{
			base.Awake();
		}

		public void OnConfirm()
		{
			_OnConfirm?.Invoke(CurrentPassword);
		}

		public void OnCheat()
		{
		}
	}
}
