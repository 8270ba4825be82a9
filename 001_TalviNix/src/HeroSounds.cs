/*
 * Avatar sound component that maps sounds to four kinds of trigger: animation geometry events,
 * named animator events, weapon hit events and blended footstep curves. The sounds are played
 * through a HeroSoundSources instance created lazily from a prefab under this object. Awake builds
 * the two lookup tables, and the event handlers look sounds up there and pass them to Sources.
 * Each Update also watches the two footstep animator floats and plays a footstep when one rises
 * above zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
	public class HeroSounds : AvatarSounds
	{
		[System.Serializable]
		public class AnimSounds
		{
			public HeroGeometry.AnimationEvent anim;
			public AudioClipList sounds;
		}

		[System.Serializable]
		public class AnimEventSounds
		{
			public string animEvent;
			public AudioClipList sounds;
		}

		[Header("Blended Footsteps")]
		public string leftFootstepParam = "FootstepLeft";
		public string rightFootstepParam = "FootstepRight";
		public AudioClipList blendedFootstepsSounds;

		[Header("Animation Sounds")]
		public AnimSounds[] animationSounds;

		[Header("Animation Events Sounds")]
		public AnimEventSounds[] eventSounds;

		[Header("Target Hit Sounds")]
		public AudioClipList targetHitSounds;

		[Header("Audio Sources Prefab")]
		public GameObject sourcesPrefab;


		protected bool _raging;
		protected HeroRageLevel _currRageLevel;
		private int _idx;
		protected HeroSoundSources _sources;
		protected float _lastFootstepLeft;
		protected float _lastFootstepRight;
		protected Dictionary<HeroGeometry.AnimationEvent, AudioClipList> _animSoundsTable;
		protected Dictionary<string, AudioClipList> _animEventSoundList;

		/// <summary>
		/// Instantiated as a child on first access, with its transform reset by
		/// Extensions.Defaults. Returns null when no prefab is set.
		/// </summary>
		public HeroSoundSources Sources {
			get {
				if (_sources == null && sourcesPrefab != null)
				{
					GameObject inst = Instantiate(sourcesPrefab, this.transform);
					Extensions.Defaults(inst.transform);
					_sources = inst.GetComponent<HeroSoundSources>();
				}
				return _sources;
			}
		}

		protected void Awake()
		{
			_animSoundsTable = new Dictionary<HeroGeometry.AnimationEvent, AudioClipList>();
			_animEventSoundList = new Dictionary<string, AudioClipList>();

			// The arrays are walked from the end and later duplicates are skipped, so for a
			// repeated key the last array entry wins.
			for (_idx = animationSounds.Length - 1; _idx >= 0; _idx--)
				if (!_animSoundsTable.ContainsKey(animationSounds[_idx].anim))
					_animSoundsTable.Add(animationSounds[_idx].anim, animationSounds[_idx].sounds);

			for (_idx = eventSounds.Length - 1; _idx >= 0; _idx--)
				if (!_animEventSoundList.ContainsKey(eventSounds[_idx].animEvent))
					_animEventSoundList.Add(eventSounds[_idx].animEvent, eventSounds[_idx].sounds);
		}

		protected override void Update()
		{
			base.Update();

			CheckFootsteps();
		}

		/// <summary>
		/// Runtime additions never replace an entry, so the first clip list registered for a name
		/// stays.
		/// </summary>
		public override void AddEventSounds(string eventName, AudioClipList clipList)
		{
			if (!_animEventSoundList.ContainsKey(eventName))
				_animEventSoundList.Add(eventName, clipList);
		}

		protected override void AnimatorEventHandler(string name)
		{
			base.AnimatorEventHandler(name);

			if (_animEventSoundList == null)
				return;

			if (!_animEventSoundList.ContainsKey(name))
				return;

			Sources.PlayEventSounds(name, _animEventSoundList[name]);
		}

		public override void GeometryEventHandler(int eventId, IEventData eventData)
		{
			base.GeometryEventHandler(eventId, eventData);

			if (_animSoundsTable == null)
				return;

			if (!_animSoundsTable.ContainsKey((HeroGeometry.AnimationEvent)eventId))
				return;

			// A BoolEventData payload whose value is false suppresses the sound, while any other
			// payload, or none, plays it. The exact type comparison means subclasses are not
			// treated as bool payloads.
			if (eventData != null && eventData.GetType() == typeof(BoolEventData))
				if (!((BoolEventData)eventData).value)
					return;

			Sources.PlayAnimationSound((HeroGeometry.AnimationEvent)eventId, _animSoundsTable[(HeroGeometry.AnimationEvent)eventId]);
		}



		protected override void ItemEffectEvent(int eventId, IEventData data)
		{
			base.ItemEffectEvent(eventId, data);
			// Only the two hit ids play a sound; every other id goes only through the base
			// handler.
			switch (eventId)
			{
				case AvatarWeaponEffect.c_ItemEffectEvent_Hit:
				case AvatarWeaponEffect.c_ItemEffectEvent_HitAlt:

					if (Sources)
					{
						Sources.PlayHitSounds(targetHitSounds);
					}
					break;
			}
		}

		/// <summary>
		/// Detects rising edges. For example, left values of 0, 0.3, 0.8, 0 over four frames play
		/// one sound, at 0.3. The previous value is stored every frame, even when no clip list is
		/// set.
		/// </summary>
		protected void CheckFootsteps()
		{
			if (_avatar == null || _avatar.Geometry == null)
				return;

			float footstepLeft = _avatar.Geometry.animator.GetFloat(leftFootstepParam);
			if (footstepLeft > 0f && _lastFootstepLeft <= 0f && blendedFootstepsSounds)
				PlayFootstepSound();
			_lastFootstepLeft = footstepLeft;

			float footstepRight = _avatar.Geometry.animator.GetFloat(rightFootstepParam);
			if (footstepRight > 0f && _lastFootstepRight <= 0f && blendedFootstepsSounds)
				PlayFootstepSound(false);
			_lastFootstepRight = footstepRight;

		}

		protected void PlayFootstepSound(bool leftFoot = true)
		{
			// Both feet share this one clip list and the one footsteps source.
			if (Sources && blendedFootstepsSounds)
				Sources.PlayFootstepSounds(blendedFootstepsSounds);
		}

	}
}
