/*
 * Top-level settings menu. It shows the build description when activated and opens each settings
 * submenu from its button. On back it saves the game settings and the Rewired user data through
 * platform storage.
 */
using System;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Utils;

namespace TalviNix
{
     public class SettingsMenu : SimpleMenu<SettingsMenu>
	{
		public Text buildId;
		
		public override void OnActivate()
		{
			base.OnActivate();
			buildId.text = PlatformManager.Instance.GetBuildDescription();
		}

		/// <summary>
		/// Both saves run after the base back handling.
		/// </summary>
		public override void OnBackPressed()
		{
			base.OnBackPressed();
			PlatformManager.Instance.Storage.SaveSettings();
            (Rewired.ReInput.userDataStore as RewiredUserData_PlatformStorage).SaveToStorage();
		}

		public void BtnOnPrivacy()
		{
			// A negative key leaves hostPrivacyKey unchanged; the privacy menu hides in either
			// case.
			GamePrivacyMenu.ShowAsSettings(key =>
			{
				if (key >= 0)
				{
					PlatformManager.Instance.GameSettings.hostPrivacyKey.Value = key;
				}
				GamePrivacyMenu.Hide();
			});
		}

		public void BtnOnInput()
		{
			ControlsSettingsMenu.Show();
		}

		public void BtnOnAudio()
		{
			AudioSettingsMenu.Show();
		}

		public void BtnOnVideo()
		{
			VideoSettingsMenu.Show();
		}

		public void BtnOnHelp()
		{
			HelpMenu.Show();
		}

		public void BtnOnReset()
		{
			if (PlatformManager.Instance)
			{
				PlatformManager.Instance.GameSettings.Reset();
			}
		}

		public void BtnOnRegion()
		{
			// Choosing the current region closes the menu without writing anything; a new code is
			// stored and saved at once, without waiting for back.
			RegionSelectMenu.Open(regionCode =>
			{
				if (PlatformManager.Instance.GameSettings.regionCode.Value.Equals(regionCode.code))
				{
					RegionSelectMenu.Close();
					return;
				}
				PlatformManager.Instance.GameSettings.regionCode.Value = regionCode.code;
				PlatformManager.Instance.Storage.SaveSettings();
				RegionSelectMenu.Close();
			});
		}
		
		public void BtnOnStreamer()
		{
			StreamerSettingsMenu.Show();
		}
	}
}
