/*
 * Holds the AudioSources a hero plays sounds through and picks one per request. A request can use
 * a source for an animation event, a source for a named event, or a fallback, and there are
 * separate sources for footsteps and hits. Awake builds lookup tables from the inspector arrays,
 * and the event play methods return without playing until it has run.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TalviNix
{
	public class HeroSoundSources : MonoBehaviour
	{
		[System.Serializable]
		public class AnimSource
		{
			public HeroGeometry.AnimationEvent anim;
			public AudioSource source;
			/// <summary>
			/// When false, a source that is already playing is left alone.
			/// </summary>
			public bool overrideSound = true;
		}

		[System.Serializable]
		public class AnimEventSource
		{
			public string animEvent;
			public AudioSource source;
		}

		[Header("Blended Footsteps Source")]
		public AudioSource footstepsSource;

		[Header("Animation Sources")]
		public AudioSource fallbackAnimationSource;
		public AnimSource[] animationSources;

		[Header("Animation Events Sources")]
		public AudioSource fallbackEventSource;
		public AnimEventSource[] eventSources;

		[Header("Target Hit Source")]
		public AudioSource targetHitSource;
	
		int _idx;

		protected Dictionary<HeroGeometry.AnimationEvent, AnimSource> _animSources;
		protected Dictionary<string, AnimEventSource> _animEventSources;

		void Awake()
		{
			_animSources = new Dictionary<HeroGeometry.AnimationEvent, AnimSource>();
			_animEventSources = new Dictionary<string, AnimEventSource>();

			// The arrays are walked from the end and later duplicates are skipped, so for a
			// repeated key the last array entry wins.
			for (_idx = animationSources.Length - 1; _idx >=0; _idx--)
				if (!_animSources.ContainsKey(animationSources[_idx].anim))
					_animSources.Add(animationSources[_idx].anim, animationSources[_idx]);

			for (_idx = eventSources.Length - 1; _idx >=0; _idx--)
				if (!_animEventSources.ContainsKey(eventSources[_idx].animEvent))
					_animEventSources.Add(eventSources[_idx].animEvent, eventSources[_idx]);
		}



		public void PlayEventSounds(string eventName, AudioClipList sounds)
		{
			if (sounds == null || _animEventSources == null)
				return;

			// The named source is used if mapped, otherwise the fallback; with neither, an error
			// is logged and nothing plays.
			if (_animEventSources.ContainsKey(eventName))
				sounds.Play(ref _animEventSources[eventName].source, true);
			else if (fallbackEventSource)
				sounds.Play(ref fallbackEventSource, true);
			else
				Debug.LogError("HeroSoundSources didn't find an audio source for anim event "+eventName);
		}

		public void PlayAnimationSound(HeroGeometry.AnimationEvent eventType, AudioClipList sounds)
		{
			if (sounds == null || _animSources == null)
				return;

			if (_animSources.ContainsKey(eventType))
			{
				AnimSource source = _animSources[eventType];
				// This amounts to: play when the source is idle, or when it is busy and override
				// is allowed.
				if (!source.source.isPlaying || (source.source.isPlaying && source.overrideSound))
					sounds.Play(ref source.source);
			}
			else if (fallbackAnimationSource)
				sounds.Play(ref fallbackAnimationSource);
			else
				Debug.LogError("HeroSoundSources didn't find an audio source for animation "+ eventType);

		}

		public void PlayFootstepSounds(AudioClipList footstepSounds)
		{
			// Missing clips or a missing source skip the sound without logging, unlike the event
			// methods.
			if (footstepSounds && footstepsSource)
				footstepSounds.Play(ref footstepsSource);
		}

		public void PlayHitSounds(AudioClipList hitSounds)
		{
			if (hitSounds && targetHitSource)
				hitSounds.Play(ref targetHitSource, true);
		}
	}
}
