using TalviNix.Game;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	/// <summary>
	/// This class provides skipping and fading capabilities on a CanvasGroup
	/// </summary>
	public class CanvasCutsceneFader : MonoBehaviour
	{
		/// <summary>
		/// The fade group.
		/// </summary>
		public CanvasGroup fadeGroup;
		/// <summary>
		/// The skip button.
		/// </summary>
		public Button skipButton;

		/// <summary>
		/// The OnSkip event.
		/// </summary>
		public System.Action OnSkip;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			// Hidden until the sequence shows it after minDuration.
			if (skipButton)
				skipButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Skip this instance.
		/// </summary>
		public void Skip()
		{
			// Do not allow to skip when the game is paused
			if (GameStateManager.Instance && GameStateManager.Instance.IsPaused)
				return;
			
			// Runs only when the game is not paused, through the check above.
			if (OnSkip != null)
				OnSkip();
		}
	}
}
