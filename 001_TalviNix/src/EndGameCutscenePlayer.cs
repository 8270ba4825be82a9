using UnityEngine;
using UnityEngine.Analytics;

namespace TalviNix
{
	/// <summary>
	/// Plays an end game cutscene when requested by our timeline
	/// </summary>
	public class EndGameCutscenePlayer : MonoBehaviour, IGameSequence
	{

		// Cached values for our end game cutscenes
		public GameObject heroWinCutscenePrefab;
		public GameObject bossWinCutscenePrefab;

		// Contains the corresponding sequence to play
		private IGameSequence _sequence;

		/// <summary>
		/// Play this instance.
		/// </summary>
		public void Play()
		{
			// Nothing to do if we're already playing
			if (IsPlaying())
				return;

			// Get the current result. If Boss won, pick that, otherwise default to hero_win
			MatchMode.MatchResult result = GameManagers.Match.Mode.Result;
			GameObject cutscenePrefab = heroWinCutscenePrefab;

			// Any result other than BOSS_WIN plays the hero cutscene.
			if (result == MatchMode.MatchResult.BOSS_WIN)
				cutscenePrefab = bossWinCutscenePrefab;

			// Instantiate the sequence
			if (cutscenePrefab != null)
			{
				// Instantiate the prefab
				GameObject obj = Instantiate(cutscenePrefab);

				// Did we find it?
				if (obj != null)
				{
					// Find the game sequence
					_sequence = obj.GetComponent<IGameSequence>();

					// Play the cutscene
					if (_sequence != null)
						_sequence.Play();
				}
			}
		}

		/// <summary>
		/// Stop this instance. Not used.
		/// </summary>
		public void Stop()
		{
		}

		/// <summary>
		/// Is playing? Queries our internal game sequence
		/// </summary>
		public bool IsPlaying()
		{
			// False before the first Play. Once the cutscene ends, a new Play spawns another
			// instance.
			return _sequence != null && _sequence.IsPlaying();
		}
	}
}
