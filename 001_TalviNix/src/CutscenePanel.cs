using TalviNix.Assets;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Plays Cutscenes. Fades the background and keeps the timing intact, showing the next geometry
	/// </summary>
	public class CutscenePanel : FadeMenu<CutscenePanel>
	{
		// The sequence we're playing
		private CutsceneMasterSequence _sequence;
		
		/// <summary>
		/// This is a wrapper function for Show(). It should handle the nasty part of playing a game cutscene
		/// </summary>
		/// <param name="sequence"></param>
		public static void Play(CutsceneMasterSequence sequence)
		{
			// Are we showing already? If so, we'll need to respawn our children tho.
			if (Instance && Instance.IsActive)
			{
				// Shut any previous operations
				Instance.StopAllCoroutines();

				// Stop showing from last time and show again, playing once visible
				Instance._pendingAction = _OnPanelVisible;
				// The show restarts with _OnPanelVisible pending. The sequence is attached right
				// after this call, and _OnPanelVisible reads it once the panel is visible.
				Instance.StartCoroutine(Instance._Show());
			}
			else
				// Safe stack - we want to have our fade first and then our setting to fullscreen works
				FadeIn(0, null, _OnPanelVisible);

			// Assign the sequence
			if (Instance != null) Instance._AttachSequence(sequence);


		}

		// This is a callback from play to trigger the actual cutscene after we have attached it
		private static void _OnPanelVisible()
		{
			// Hide AFTER assigning the sequence, in some cases there might not be a sequence
			if (Instance &&  Instance._sequence && Instance._sequence.chain)
			{
				// Now play the cutscene
				Instance._sequence.chain.Play();
			}
		}

		// Assigns the given sequence to our hierarchy (preserving our root structure)
		private void _AttachSequence(CutsceneMasterSequence sequence)
		{
			// Remove the previous cutscene from the hierarchy
			if (_sequence != null)
				_sequence.transform.SetParent(null);

			// Save off the current cutscene
			_sequence = sequence;

			// Reparent under our canvas
			_sequence.transform.SetParent(canvasGroup.transform, false);

			// Refresh the required selectables
			_RefreshSelectables();
		}
	}
}
