using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// This class plays audio clips as sequential background track with a crossfade effect.
	/// </summary>
	public class AudioCutsceneHandler : MonoBehaviour
	{

		/// <summary>
		/// Gets the currently playing background clip
		/// </summary>
		/// <value>The currently playing background clip.</value>
		public AudioClip CurrentlyPlayingBackgroundClip
		{
			get
			{
				if (audioSourceBackground.isPlaying)
					return audioSourceBackground.clip;
				return null;
			}
		}

		/// <summary>
		/// Determines if there is a background track waiting to be played.
		/// </summary>
		/// <value><c>true</c> if there is a next background track pending; otherwise, <c>false</c>.</value>
		public bool NextBgTrackPending
		{
			// True only when a clip is queued and the current track is not the protected one. This
			// ends the current track's play wait early.
			get { return _nextAudioClip && CurrentlyPlayingBackgroundClip != _protectedAudioClip; }
		}
		
		public AudioSource audioSourceBackground;
		public AudioSource audioSourceSoundEffects;

		public float fadeInTime = 0.1f;

		public float fadeOutTime = 0.3f;
		
		public float playDelay = 0.1f;
		
		public AnimationCurve fadeCurve;

		private AudioClip _nextAudioClip;
		private AudioClip _protectedAudioClip;
		private Coroutine _fadeRoutine;
		private bool _playing;
		private bool _stopped;
		private bool _paused;
		/// <summary>
		/// Static registry of all live handlers, used by the static pause and resume calls.
		/// </summary>
		private static HashSet<AudioCutsceneHandler> _handlers;

		private void Awake()
		{
			if (_handlers == null)
				_handlers = new HashSet<AudioCutsceneHandler>();
			
			_handlers.Add(this);
		}

		private void OnDestroy()
		{
			_handlers.Remove(this);
		}

		private void Update()
		{
			// If we are playing a protected audio clip, keep waiting
			// Avoid comparing with null since it seems to create problems with clips from PlayFab
			if (CurrentlyPlayingBackgroundClip == _protectedAudioClip && CurrentlyPlayingBackgroundClip != null)
				return;
			
			// If we are not playing the protected audio clip, start the fading when needing it
			if (!_playing && _nextAudioClip != null)
			{
				// Starts only when idle with a clip queued. While the protected clip plays, Update
				// returns before reaching this.
				_fadeRoutine = StartCoroutine(_PlayBgTrackRoutine(_nextAudioClip));
			}
		}

		/// <summary>
		/// Add the background clip to the next in line and start playing it when the other tracks
		/// have finished fading. Pass waitForFade=false to stop the current playing track immediately.
		/// </summary>
		/// <param name="clip">Clip.</param>
		/// <param name="waitForFade">If set to <c>false</c>, the current track will be stopped and the new one will be played from the start.</param>
		public void PlayBackgroundClip(AudioClip clip, bool waitForFade = true)
		{
			if (audioSourceBackground != null)
			{
				// There is a single queue slot, so a newer request replaces any clip not yet
				// started.
				_nextAudioClip = clip;

				// If we are requested to stop immediately, do it, but only if the current song is *not* the protected one
				if (!waitForFade && CurrentlyPlayingBackgroundClip != _protectedAudioClip)
				{
					// The immediate stop is ignored while the protected clip plays. The clip then
					// stays queued until that clip ends.
					if (_fadeRoutine != null)
						StopCoroutine(_fadeRoutine);
					
					_playing = false;
					audioSourceBackground.Stop();
				}
			}
		}

		/// <summary>
		/// Stops the background clip, either immediately or by fading it out first. Optionally, clear the audio clip in the queue
		/// </summary>
		public void StopBackgroundClip(bool withFade = true, bool clearNextClip = false)
		{
			if (audioSourceBackground != null)
			{
				// _stopped ends the routine's play wait, so a faded stop goes through the normal
				// fade-out.
				_stopped = true;

				if (clearNextClip)
					_nextAudioClip = null;
				
				if (!withFade)
				{
					audioSourceBackground.Stop();

					if (_fadeRoutine != null)
						StopCoroutine(_fadeRoutine);

					_playing = false;
				}
			}
		}

		/// <summary>
		/// Protects the given audio clip from being overruled by the next background track. Use it for any
		/// high-priority narration.
		/// </summary>
		/// <param name="clip">Clip.</param>
		public void ProtectAudioClip(AudioClip clip)
		{
			_protectedAudioClip = clip;
		}

		/// <summary>
		/// Plays a sounds effect
		/// </summary>
		/// <param name="sound">Sound.</param>
		public void PlaySoundEffect(AudioClip sound)
		{
			if (audioSourceSoundEffects != null)
				audioSourceSoundEffects.PlayOneShot(sound);
		}

		/// <summary>
		/// Pauses the playback of all audio clips on this handler
		/// </summary>
		public static void PauseBackgroundClips()
		{
			foreach (AudioCutsceneHandler handler in _handlers)
			{
				handler._paused = true;
				// Every registered handler needs a background source assigned, or this loop
				// throws.
				handler.audioSourceBackground.Pause();
			}
		}

		/// <summary>
		/// Resumes playback of all background clip tracks
		/// </summary>
		public static void ResumeBackgroundClips()
		{
			foreach (AudioCutsceneHandler handler in _handlers)
			{
				handler._paused = false;
				handler.audioSourceBackground.UnPause();
			}
		}
			
		/// <summary>
		/// Fade in to play a track, then fade out and play the next
		/// </summary>
		/// <returns></returns>
		/// <param name="clip">Clip.</param>
		private IEnumerator _PlayBgTrackRoutine(AudioClip clip)
		{
			_playing = true;
			_stopped = false;
			_nextAudioClip = null;

			// Time left at full volume, for example a 10 s clip with 0.1 + 0.3 fades gives 9.6 s.
			// A clip shorter than both fades gives a negative value and skips the wait.
			float playTime = clip.length - fadeInTime - fadeOutTime;
			float fadeTime = fadeInTime;
			
			// The fade-in ramps the source before the new clip is assigned. The new clip then
			// starts at volume 1.
			audioSourceBackground.volume = 0.0f;
			
			// Only play fade if needed
			if (fadeInTime>0)
			{
				while (fadeTime > 0.0f)
				{
					// Fade in of new track
					if (_paused)
						yield return null;
					else
					{
						fadeTime -= Time.deltaTime;
						// The curve input goes from 0 to 1 over fadeInTime.
						audioSourceBackground.volume = (fadeCurve.Evaluate(Mathf.Clamp01(1 - fadeTime / fadeInTime)));
						
						yield return null;
					}
				}
			}
			
			audioSourceBackground.volume = 1.0f;

			audioSourceBackground.clip = clip;
			audioSourceBackground.Play();
			
			// Wait one frame before we consider the next track
			yield return null;
				
			// Wait for next clip, fade out then play next
			while(playTime > 0.0f && !NextBgTrackPending && !_stopped)
			{
				if (_paused)
					yield return null;
				else
				{
					playTime -= Time.deltaTime;
					
					yield return null;
				}
			}

			
			fadeTime = fadeOutTime;

			if (fadeTime > 0)
			{
				while (fadeTime > 0.0f)
				{
					// Fade out of the old track
					if (_paused)
						yield return null;
					else
					{
						fadeTime -= Time.deltaTime;
						// The curve input goes from 1 to 0 over fadeOutTime.
						audioSourceBackground.volume = (fadeCurve.Evaluate(Mathf.Clamp01(fadeTime / fadeOutTime)));
						yield return null;
					}
				}
			}

			audioSourceBackground.volume = 0.0f;
			audioSourceBackground.Stop();
			_playing = false;
			// Clearing _playing lets Update start the next queued clip.
			_stopped = true;
		}
	}
}
