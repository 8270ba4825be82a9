using System.Collections;
using System.Collections.Generic;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
	public class CutsceneMasterSequence : GameSequence
	{
		// This is the actual story scene name
		public string storyScene = "StoryScene";
		public bool loadsStoryScene;
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		public override void Awake()
		{
			// base.Awake is not called here.
			if (chain)
				chain.OnChainFinished += _OnChainFinished;
		}

		/// <summary>
		/// Plays this Cutscene and opens canvas.
		/// </summary>
		public override void Play()
		{
			// Sets _playing directly instead of calling base.Play.
			_playing = true;
			StartCoroutine(_SceneSequenceRoutine(() =>
			{
				CutscenePanel.Play(this);
			}));
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			
			StopAllCoroutines();

			// Only persistent sequences that load the story scene destroy themselves on stop.
			if (persistent && loadsStoryScene)
				Destroy(gameObject);
		}

		/// <summary>
		/// This listens to the chain's OnChainFinished event
		/// </summary>
		private void _OnChainFinished()
		{
			// Done
			Stop();

			// Close the cutscene speeds up the cutscene fading if it is still doing this
			CutscenePanel.FadeOut(0);
		}

		/// <summary>
		/// Loads the story scene if required, waits for it to finish loading and then calls the ready action.
		/// </summary>
		/// <returns>IEnumerator</returns>
		private IEnumerator _SceneSequenceRoutine(System.Action readyAction)
		{
			if (loadsStoryScene)
			{
				// The panel is shown only after the scene load finishes.
				SceneManager.Instance.LoadScene(storyScene, true);
				
				// Wait until the scene is loaded
				yield return new WaitUntil(() =>
				{
					return !SceneManager.Instance.LoadingInProgress;
				});
			}
			
			// We are done
			if (readyAction != null)
				readyAction();
		}
		
		
	}
}
