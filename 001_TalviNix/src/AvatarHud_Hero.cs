/*
 * World-space HUD for a hero that tints health, rage and base-sprite widgets with the player's
 * colour. Setup builds the widgets from prefabs and subscribes to the avatar's resource and
 * geometry events. Those events then drive the bar levels and hide or show the bars on death and
 * respawn. LateUpdate keeps chosen transforms facing the camera and makes others follow the root
 * bone at fixed offsets. OnDestroy removes the subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	/**
	 * Behaviour for rage bar and other on-world stats bars inside the player geometry.
	 */
	public class AvatarHud_Hero : AvatarHud
	{
		[Header("General")]
		public Transform[] faceCamList;
		public Transform[] followRootBone;
		public Vector3 followRootBoneAxis = Vector3.one;

		[Header("Base Sprite")]
		public GameObject baseSpritePrefab;
		public Transform baseSpriteParent;

		[Header("Health")]
		public GameObject healthBarPrefab;
		public Transform healthParParent;

		[Header("Rage")]
		public GameObject rageBarPrefab;
		public Transform rageBarParent;
		public Vector3 rageFaceCamAxis = Vector3.one;

		/// <summary>
		/// Filled in Setup only when the matching prefab is set.
		/// </summary>
		Lifebar healthBar;
		SegmentedLifebar rageBar;

		GameObject _baseSprite;
		SpriteRenderer[] _baseSprites;

		/// <summary>
		/// Set on a Die event so that only a later Respawn brings the bars back.
		/// </summary>
		bool _restoreBars;

		/// <summary>
		/// One offset per followRootBone entry, captured in Setup. It stays null when there are no
		/// followers or no root bone, and LateUpdate then skips following.
		/// </summary>
		Vector3[] _rootBoneOffsets;

		public override void Setup()
		{
			base.Setup();
			// The player's description colour tints every bar image and base sprite created below.
			var c = _avatar.PlayerCharacter.RoomPlayer.Description.color;
			if (_avatar.AvatarState)
				_avatar.AvatarState.OnResourceChanged += OnResourceChanged;

			// anclaje de HUD
			if (healthBarPrefab)
			{
				var healthBar_1 = Instantiate(healthBarPrefab, healthParParent);
				healthBar_1.transform.localPosition = Vector3.zero;
				healthBar = healthBar_1.GetComponent<Lifebar>();
				var platers = healthBar.lifeBar.GetComponentsInChildren<Image>();
				foreach (var image in platers)
					image.color = c;
			}

			if (rageBarPrefab)
			{
				var rageBar_1 = Instantiate(rageBarPrefab, rageBarParent);
				rageBar_1.transform.localPosition = Vector3.zero;
				rageBar = rageBar_1.GetComponent<SegmentedLifebar>();
				rageBar.lifeBar.color = c;
				for (int rageLifebar = 0; rageLifebar < rageBar.extraLifebars.Length; rageLifebar++)
					rageBar.extraLifebars[rageLifebar].color = c;
			}

			// Each follower's start offset from the root bone is scaled per axis. Example:
			// follower at (0,2,1), root at (0,1,0) and axis (1,0,1) give offset (0,0,1). The
			// follower then tracks the root one unit along z at the root's own height.
			if (followRootBone.Length > 0 && _avatar.Geometry.rootBone)
			{
				_rootBoneOffsets = new Vector3[followRootBone.Length];
				for (int i = 0; i < followRootBone.Length; i++)
				{
					_rootBoneOffsets[i] = followRootBone[i].transform.position - _avatar.Geometry.rootBone.position;
					_rootBoneOffsets[i].x *= followRootBoneAxis.x;
					_rootBoneOffsets[i].y *= followRootBoneAxis.y;
					_rootBoneOffsets[i].z *= followRootBoneAxis.z;
				}
			}

			// The base sprite starts hidden and is shown below only when the match is already in
			// PLAY or COUNTDOWN.
			_baseSprite = Instantiate(baseSpritePrefab, baseSpriteParent);
			_baseSprite.transform.localPosition = Vector3.zero;
			_baseSprite.transform.localRotation = Quaternion.identity;
			_baseSprite.SetActive(false);
			_baseSprites = _baseSprite.GetComponentsInChildren<SpriteRenderer>();
			for (int baseSprite = 0; baseSprite < _baseSprites.Length; baseSprite++)
				_baseSprites[baseSprite].color = c;

			_avatar.Geometry.OnGeometryEvent += OnAnimationEvent;

			rageBar.UpdateLevel(0);
			// When the HUD is created mid-match, the bars are forced always visible and the base
			// sprite is shown at once.
			if (GameManagers.Match != null)
			{
				if (GameManagers.Match.GetState() == MatchManager.State.PLAY ||
					GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN)
				{
					healthBar.alwaysShow = true;
					rageBar.alwaysShow = true;
					_baseSprite.SetActive(true);
				}
			}
		}

		/// <summary>
		/// LateUpdate runs after animation, so following uses this frame's root bone position.
		/// </summary>
		protected void LateUpdate()
		{
			if (GameCamera.instance)
			{
				for (int i = 0; i < faceCamList.Length; i++)
					GameCamera.instance.FaceMe(faceCamList[i]);
			}

			if (_rootBoneOffsets != null)
			{
				for (int i = 0; i < _rootBoneOffsets.Length; i++)
					followRootBone[i].transform.position = _avatar.Geometry.rootBone.position + _rootBoneOffsets[i];
			}

			// The rage bar parent is turned separately, with the three rageFaceCamAxis components
			// passed to FaceMe.
			if (GameCamera.instance)
				GameCamera.instance.FaceMe(rageBarParent, rageFaceCamAxis.x, rageFaceCamAxis.y, rageFaceCamAxis.z);
		}

		/// <summary>
		/// Unsubscribes from both events added in Setup, checking each source for null because the
		/// avatar may already be destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_avatar)
			{
				if (_avatar.Geometry)
					_avatar.Geometry.OnGeometryEvent -= OnAnimationEvent;

				if (_avatar.AvatarState)
					_avatar.AvatarState.OnResourceChanged -= OnResourceChanged;
			}
		}

		/// <summary>
		/// The bars take 0..1 levels. Hit points are current divided by the max argument.
		/// </summary>
		protected void OnResourceChanged(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
		{
			switch (resource)
			{
				case AvatarState.Resource.HitPoints:
					healthBar.UpdateLevel((float)current / max);
					break;
				case AvatarState.Resource.Rage:
					HeroParameters heroParams = (avatarState as HeroAvatarState).Params;
					float level = 0;
					// Rage uses the state's maxRagePoints instead of the max argument, and
					// InverseLerp clamps the result to 0..1. Example: 25 of 100 gives 0.25.
					level = Mathf.InverseLerp(0, avatarState.maxRagePoints, current);
					rageBar.UpdateLevel(level);
					break;
			}
		}

		/// <summary>
		/// The event id is cast to the hero geometry's animation event enum. Other ids fall through
		/// with no effect.
		/// </summary>
		void OnAnimationEvent(int eventId, IEventData data)
		{
			switch ((HeroGeometry.AnimationEvent)eventId)
			{
				case HeroGeometry.AnimationEvent.Die:
					if (healthBar)
						healthBar.gameObject.SetActive(false);
					if (rageBar)
						rageBar.gameObject.SetActive(false);
					_restoreBars = true;
					break;
				case HeroGeometry.AnimationEvent.Respawn:
					// The bars return only if a Die came first and the respawn data carries true.
					// Otherwise they stay hidden and the flag is kept.
					if (_restoreBars && (data as BoolEventData).value)
					{
						if (healthBar)
							healthBar.gameObject.SetActive(true);
						if (rageBar)
							rageBar.gameObject.SetActive(true);
						_restoreBars = false;
					}
					break;
			}
		}
	}
}
