using System.Collections;
using System.Collections.Generic;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	/// <summary>
	/// Game sequences provide mechanisms for creating several cutscenes that
	/// are played sequentially or randomly one after the other. They utilize
	/// coroutines to enable easy scripting of the behavior.
	/// This sequence fades a CanvasGroup in, waits for a duration, a skip or
	/// a selected option, and fades it out again.
	/// </summary>
	public class CanvasCutsceneSequence : GameSequence
	{
		/// <summary>
		/// The fade prefab.
		/// </summary>
		public GameObject faderPrefab;
		/// <summary>
		/// The text group.
		/// </summary>
		public CanvasGroup textGroup;
		/// <summary>
		/// The fade in.
		/// </summary>
		public float fadeIn = 0.4f;
		/// <summary>
		/// The fade out.
		/// </summary>
		public float fadeOut = 0.2f;
		/// <summary>
		/// The fade curve.
		/// </summary>
		public AnimationCurve fadeCurve;

		/// <summary>
		/// The duration in seconds. When interactive, the time to wait before an option can end the sequence.
		/// </summary>
		public float duration;
		/// <summary>
		/// The minimum duration to show the skip button.
		/// </summary>
		public float minDuration = 3.0f;

		/// <summary>
		/// If set to <c>true</c> interactive.
		/// </summary>
		public bool interactive;
		
		/// <summary>
		/// If set to <c>true</c>, the sequence will always wait for a skip, even if a given duration has been defined.
		/// </summary>
		public bool alwaysWaitForSkip = true;
		
		/// <summary>
		/// If set to <c>true</c> show loading screen.
		/// </summary>
		public bool showLoadingScreen;
		
		/// <summary>
		/// GameObject of a content to show on the loading screen the cutscene is followed by
		/// </summary>
		public GameObject loadingScreenContent;
		
		// User selected option from the list of available ones. -1 until one is found
		private int _option = -1;

		/// <summary>
		/// The OnSelectOption event.
		/// </summary>
		public System.Action<int> OnSelectOption;

		// Determines if we need to skip immediately
		private bool _skip;
		// Keeps track of whether we should display a button to skip
		private bool _showSkip;
		private CanvasCutsceneFader _fader;

		/// <summary>
		/// Instantiate the fade prefab.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			if (faderPrefab)
			{
				GameObject obj = Instantiate(faderPrefab, transform);
				_fader = obj.GetComponent<CanvasCutsceneFader>();

				if (_fader)
				{
					// The fader starts fully opaque so the screen is covered before the fade-in.
					_fader.OnSkip += _Skip;

					// Cover the screen
					_fader.fadeGroup.alpha = 1.0f;
				}
			}

			// Hide
			if (textGroup)
				textGroup.alpha = 0.0f;

			_skip = false;
			_showSkip = false;
		}

		/// <summary>
		/// Plays the sequence.
		/// </summary>
		public override void Play()
		{
			base.Play();
			// When loadingScreenContent is set, it is instantiated here and again at the end if
			// showLoadingScreen is set. Each time, the manager's reference is replaced.
			StartCoroutine(_Play());

			if (loadingScreenContent != null)
			{
				GameObject go = Instantiate(loadingScreenContent);
				VideoManager.Instance.LoadingScreenContent = go.AddComponent<LoadingScreenContent>();
				go.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			
			// This also ends _Play, so stopping mid-cutscene skips the remaining fades.
			StopAllCoroutines();
		}

		/// <summary>
		/// Selects the option, unless one has already been selected.
		/// </summary>
		/// <param name="option">Option.</param>
		public void SelectOption(int option)
		{
			// The first selected option wins, and later calls are ignored.
			if (_option == -1)
			{
				_option = option;

				if (OnSelectOption != null)
					OnSelectOption(option);
			}
		}

		/// <summary>
		/// Plays the sequence. The fader and the text fade in, the scene waits, then both fade out.
		/// </summary>
		/// <returns>IEnumerator</returns>
		private IEnumerator _Play()
		{
			// Fade in
			if (_fader)
				yield return StartCoroutine(Extensions.Fade(_fader.fadeGroup, fadeIn, fadeCurve, 1f, 0f));

			// The fades run one after another: first the fader goes from 1 to 0, then the text
			// goes from 0 to 1.
			if (textGroup)
				yield return StartCoroutine(Extensions.Fade(textGroup, fadeIn, fadeCurve, 0f, 1f));

			// Wait one frame
			yield return null;

			if (interactive)
			{
				CutscenePanel.Instance.EnableMouse(true);
				CutscenePanel.Instance.AutoSelect(true);
			}

			// Play the cutscene - wait for duration or wait for the user to interact
			if (interactive)
			{
				// Wait for the given duration first
				yield return new WaitForSeconds(duration);

				// Wait for the user to select an option in order to move on
				yield return new WaitWhile(() => { return _option == -1; });
			}
			else
			{
				// With alwaysWaitForSkip set, or a negative duration, only a skip ends the wait.
				// Otherwise it ends after duration, for example 5 s, and the skip button appears
				// once minDuration (3 s) has passed.
				float startTime = Time.time;
				
				// Wait until the cutscene is a good length? (i.e. If we have a duration)
				do
				{
					// We need to show the skip button?
					if (!_showSkip && _fader != null && Time.time - startTime > minDuration)
					{
						// Show it
						_fader.skipButton.gameObject.SetActive(true);
						
						// Attempt to change menu options
						CutscenePanel.Instance.EnableMouse(true);
						// select first
						if (CutscenePanel.Instance)
							CutscenePanel.Instance.AutoSelect(true);
						

						// Change state
						_showSkip = true;
					}

					// Wait one more frame
					yield return null;

					// Check if the user requested the scene to go fast or
					if (_skip)
						break;
				}
				// The condition is a bit weird, but means: If we don't permit infinite durations and the duration is ok
				// then keep checking. Because we might not be skipping
				while (alwaysWaitForSkip || duration < 0 || Time.time - startTime < duration);
			}

			// Fade out the text
			if (textGroup)
				yield return StartCoroutine(Extensions.Fade(textGroup, fadeOut, fadeCurve, 1f, 0f));

			
			// Requires a CutscenePanel instance to exist.
			CutscenePanel.Instance.EnableMouse(false);
			
			
			if (loadingScreenContent != null && showLoadingScreen)
			{
				GameObject go = Instantiate(loadingScreenContent);
				VideoManager.Instance.LoadingScreenContent = go.AddComponent<LoadingScreenContent>();
				go.gameObject.SetActive(false);
				
				FadeMenu<LoadingScreenMenu>.Show();
			}
			
			// Fade out
			if (_fader)
				yield return StartCoroutine(Extensions.Fade(_fader.fadeGroup, fadeOut, fadeCurve, 0f, 1f));

			// Go to the next scene
			Stop();
		}

		// Skips the scene as fast as possible
		private void _Skip()
		{
			// The flag is checked after the next frame's yield in _Play.
			_skip = true;
		}
	}
}
