using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// This class provides an extension to GameSequences to support audio effects (loosely based on CanvasAddons)
	/// </summary>
	public class AudioCutsceneAddon : MonoBehaviour
	{
		public GameObject audioCutscenePrefab;

		[Tooltip("If true, the audio clips will automatically play as soon as the sequence start")]
		public bool playOnSequenceStart = true;

		[Tooltip("If true, the audio clips will stop as soon as the sequence ends")]
		public bool stopOnSequenceEnd = true;

		[Tooltip("The background track that can be played by this addon")]
		public AudioClip narratorClip;

		[Tooltip("Sound effects that can be played by this addon")]
		public AudioClip[] soundEffects;

		private bool _started;
		private GameSequence _gSeq;
		private AudioCutsceneHandler _audioHandler;
		private GameObject _audioHandlerFromPrefab;
		private AudioClip _pendingBgAudioClip;

		/// <summary>
		/// Start this instance and register callbacks to the GameSequence
		/// </summary>
		private void Start()
		{
			// A GameSequence is required on the same object; without it the next line fails.
			_gSeq = GetComponent<GameSequence>();
			_audioHandler = _gSeq.GetComponent<AudioCutsceneHandler>();

			// If no audioHandler is found on the extended GameSequence, create a new one as child object
			if (_audioHandler == null)
			{
				// The handler lives as the first child of the parent chain. Reusing it lets every
				// addon on one chain share a single handler and its clip queue.
				if (_gSeq.ParentChain.transform.childCount == 0)
				{
					_CreateAudioHandler();
				}
				else
				{
					_audioHandler = _gSeq.ParentChain.transform.GetChild(0).GetComponent<AudioCutsceneHandler>();
					if (_audioHandler == null)
					{
						_CreateAudioHandler();
					}
				}
			}

			// When the sequence is already playing, OnPlay has already fired, so play now.
			// _started keeps the later OnPlay callback from playing a second time.
			if (_gSeq.IsPlaying() && playOnSequenceStart)
			{
				PlaySounds();
			}

			if (playOnSequenceStart)
				_gSeq.OnPlay += PlaySounds;

			if (stopOnSequenceEnd)
				_gSeq.OnStop += StopSounds;
		}

		/// <summary>
		/// Protects the given audio clip from being overruled by the next background track. Use it for any
		/// high-priority narration.
		/// </summary>
		public void ProtectAudioClip(AudioClip clip)
		{
			// While no handler exists, only the latest clip is kept. _CreateAudioHandler plays it,
			// but not as protected.
			if (_audioHandler == null)
				_pendingBgAudioClip = clip;
			else
				_audioHandler.ProtectAudioClip(clip);
		}

		/// <summary>
		/// Plays the narration
		/// </summary>
		public void PlayNarratorClip(AudioClip clip)
		{
			// Without a handler the clip is stored for _CreateAudioHandler, replacing any earlier
			// pending clip.
			if (_audioHandler == null)
				_pendingBgAudioClip = clip;
			else
				_audioHandler.PlayBackgroundClip(clip);
		}
		
		
		/// <summary>
		/// Plays the narration right away, without waiting for the next clip to finish
		/// </summary>
		public void PlayNarratorClipWithSkip(AudioClip clip)
		{
			// Without a handler this behaves like PlayNarratorClip, and the skip is lost.
			if (_audioHandler == null)
				_pendingBgAudioClip = clip;
			else
				_audioHandler.PlayBackgroundClip(clip, false);
		}

		/// <summary>
		/// Play the specified soundEffects and backgroundTrack.
		/// </summary>
		public void PlaySounds()
		{
			// Runs only once per instance. _started is never reset, so replaying the sequence does
			// not restart the sounds.
			if (_started)
				return; 
			
			_started = true;
			if (_audioHandler == null)
				_pendingBgAudioClip = narratorClip;
			else
			{
				_audioHandler.PlayBackgroundClip(narratorClip);
				
				foreach (var soundEffect in soundEffects)
					_audioHandler.PlaySoundEffect(soundEffect);
			}
		}

		/// <summary>
		/// Stop the backgroundTrack.
		/// </summary>
		public void StopSounds()
		{
			// Needs a handler. It fades out and leaves any queued clip in place.
			_audioHandler.StopBackgroundClip();
		}

		/// <summary>
		/// Destroy the audiocutsceneprefab if it has been instantiated.
		/// </summary>
		private void OnDestroy()
		{
			if (_audioHandlerFromPrefab != null) Destroy(_audioHandlerFromPrefab);
		}

		/// <summary>
		/// Instantiates the AudioCutsceneHandler prefab as the first child of the parent chain.
		/// </summary>
		private void _CreateAudioHandler()
		{
			var obj = Instantiate(audioCutscenePrefab, _gSeq.ParentChain.transform);
			// The handler is set as first sibling so that other addons find it through
			// GetChild(0).
			obj.transform.SetAsFirstSibling();
			_audioHandler = obj.GetComponent<AudioCutsceneHandler>();
			// The pending clip may be null if nothing was requested before creation.
			_audioHandler.PlayBackgroundClip(_pendingBgAudioClip);
		}
	}
}
