/*
 * Plays boss audio from four sources: animator floats for footsteps and foley, polled in Update
 * and played on rising edges; named animator events matched against eventSounds; geometry events
 * matched against animationSounds and filtered by upgrade state; and weapon hit events. Start
 * builds a set of the events that have animationSounds entries and starts the looping idle sound,
 * and Setup caches the BossAvatarState the upgrade checks read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
	public class BossSounds : AvatarSounds
	{
		public bool footstepsOneShot = false;
		public AudioClipList blendedFootstepsSounds;
		public AudioSource footstepsSoundSource;

		[Header("Blended Footsteps")]
		public string leftFootstepParam = "FootstepLeft";
		public string rightFootstepParam = "FootstepRight";

		public bool blendedFolleyOneShot = false;
		public AudioClipList blendedFoleySounds;
		public AudioSource blendedFoleySource;

		[Header("Blended Foley")]
		public string blendedFoleyParam = "BlendedFoley";

		[Header("Animation Sounds")]
		public AudioSource idleSoundSource;
		public AudioClip idleSound;
		[Space]
		public AnimSounds[] animationSounds;

		[Header("Animation Events Sounds")]
		public AnimEventSounds[] eventSounds;

		[Header("Target Hit Sounds")]
		public AudioSource targetHitSource;
		public AudioClipList targetHitSounds;

		[System.Serializable]
		public class AnimSounds
		{
			public enum UpgradeCondition
			{
				None,
				Upgraded,
				NotUpgraded,
			}

			public BossGeometry.AnimationEvent anim;
			public UpgradeCondition upgradeCondition = UpgradeCondition.None;
			public AudioSource source;
			public AudioClipList sounds;
		}

		[System.Serializable]
		public class AnimEventSounds
		{
			public string animEvent;
			public AudioSource source;
			public AudioClipList sounds;
		}

		/// <summary>
		/// Cached in Setup; while null, upgrade-conditioned sounds fail their check.
		/// </summary>
		private BossAvatarState _bossState = null;

		private int _idx;
		/// <summary>
		/// Events with at least one animationSounds entry, letting GeometryEventHandler skip the
		/// rest without scanning the array.
		/// </summary>
		private HashSet<BossGeometry.AnimationEvent> _animSoundsTable = null;

		/// <summary>
		/// Previous frame's animator values, kept for edge detection.
		/// </summary>
		protected float _lastFootstepLeft;
		protected float _lastFootstepRight;

		protected float _lastBlendedFoley;

		protected void CheckBlendedSounds()
		{
			if (_avatar == null || _avatar.Geometry == null)
				return;

			if (blendedFootstepsSounds)
			{
				var footstepLeft = _avatar.Geometry.animator.GetFloat(leftFootstepParam);
				// Plays on a rising edge only: values 0, 0.3, 0.8 play once, at 0.3, and again
				// only after dropping back to zero or below.
				if (footstepLeft > 0.0f && _lastFootstepLeft <= 0.0f && footstepsSoundSource && blendedFootstepsSounds)
				{
					blendedFootstepsSounds.Play(ref footstepsSoundSource, footstepsOneShot);
				}
				_lastFootstepLeft = footstepLeft;

				var footstepRight = _avatar.Geometry.animator.GetFloat(rightFootstepParam);
				if (footstepRight > 0.0f && _lastFootstepRight <= 0.0f && footstepsSoundSource && blendedFootstepsSounds)
				{
					blendedFootstepsSounds.Play(ref footstepsSoundSource, true);
				}
				_lastFootstepRight = footstepRight;
			}

			if (blendedFoleySounds)
			{
				var foley = _avatar.Geometry.animator.GetFloat(blendedFoleyParam);
				if (foley > 0.0f && _lastBlendedFoley <= 0.0f && blendedFoleySounds && blendedFoleySource)
				{
					blendedFoleySounds.Play(ref blendedFoleySource, blendedFolleyOneShot);
				}
				_lastBlendedFoley = foley;
			}
		}

		protected override void Update()
		{
			base.Update();

			CheckBlendedSounds();
		}

		protected override void Start()
		{
			base.Start();

			if (_animSoundsTable == null)
			{
				_animSoundsTable = new HashSet<BossGeometry.AnimationEvent>();
			}

			// Several entries may share an event; the set keeps one copy of each.
			for (_idx = animationSounds.Length - 1; _idx >= 0; --_idx)
			{
				if (!_animSoundsTable.Contains(animationSounds[_idx].anim))
				{
					_animSoundsTable.Add(animationSounds[_idx].anim);
				}
			}

			// The idle loop starts once here and is stopped by a Die geometry event.
			if (idleSoundSource && idleSound)
			{
				idleSoundSource.clip = idleSound;
				idleSoundSource.loop = true;
				idleSoundSource.Play();
			}
		}

		public override void Setup(Avatar avatar)
		{
			base.Setup(avatar);

			_bossState = avatar.AvatarState as BossAvatarState;
		}

		protected override void AnimatorEventHandler(string name)
		{
			base.AnimatorEventHandler(name);

			// Every entry whose name matches plays, so several sounds can answer one animator
			// event.
			for (_idx = eventSounds.Length - 1; _idx >= 0; --_idx)
			{
				if (eventSounds[_idx].animEvent == name)
				{
					if (eventSounds[_idx].source && eventSounds[_idx].sounds)
					{
						eventSounds[_idx].sounds.Play(ref eventSounds[_idx].source, true);
					}
				}
			}
		}

		public override void GeometryEventHandler(int eventId, IEventData data)
		{
			base.GeometryEventHandler(eventId, data);

			if (_animSoundsTable == null)
				return;

			if (!_animSoundsTable.Contains((BossGeometry.AnimationEvent)eventId))
				return;

			BossGeometry.AnimationEvent e = (BossGeometry.AnimationEvent)eventId;

			// Only an exact BoolEventData false counts as a stop: it stops every matching playing
			// source whose condition holds and plays nothing.
			if (data != null && data.GetType() == typeof(BoolEventData) && !((BoolEventData)data).value)
			{
				for (_idx = animationSounds.Length - 1; _idx >= 0; --_idx)
				{
					if (e == animationSounds[_idx].anim && CheckUpgradeCondition(animationSounds[_idx].upgradeCondition))
					{
						if (animationSounds[_idx].source && animationSounds[_idx].source.isPlaying)
						{
							animationSounds[_idx].source.Stop();
						}
					}
				}
				return;
			}

			if (e == BossGeometry.AnimationEvent.Die)
			{
				if (idleSoundSource)
				{
					idleSoundSource.Stop();
				}
			}

			// True, non-bool or null data plays the first match scanning from the end, so the last
			// qualifying entry in the array wins and earlier ones are skipped.
			for (_idx = animationSounds.Length - 1; _idx >= 0; --_idx)
			{
				if (e == animationSounds[_idx].anim && CheckUpgradeCondition(animationSounds[_idx].upgradeCondition))
				{
					if (animationSounds[_idx].source && animationSounds[_idx].sounds)
					{
						animationSounds[_idx].sounds.Play(ref animationSounds[_idx].source);
					}

					break;
				}
			}
		}

		protected override void ItemEffectEvent(int eventId, IEventData data)
		{
			base.ItemEffectEvent(eventId, data);

			switch (eventId)
			{
				// Both hit variants play from the same list.
				case AvatarWeaponEffect.c_ItemEffectEvent_HitAlt:
				case AvatarWeaponEffect.c_ItemEffectEvent_Hit:
				{
					if (targetHitSource && targetHitSounds)
					{
						targetHitSounds.Play(ref targetHitSource, true);
					}
					break;
				}
			}
		}

		/// <summary>
		/// None always passes; the other two need the cached boss state and fail without it.
		/// </summary>
		private bool CheckUpgradeCondition(BossSounds.AnimSounds.UpgradeCondition cond)
		{
			switch (cond)
			{
			case global::TalviNix.BossSounds.AnimSounds.UpgradeCondition.None:
				return true;
			case global::TalviNix.BossSounds.AnimSounds.UpgradeCondition.Upgraded:
				if (_bossState == null)
					return false;
				return _bossState.Upgraded;
			case global::TalviNix.BossSounds.AnimSounds.UpgradeCondition.NotUpgraded:
				if (_bossState == null)
					return false;
				return !_bossState.Upgraded;
			}
			return false;
		}
	}
}
