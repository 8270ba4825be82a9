/*
 * Full hero HUD with a nameplate, health, rage and ability bars, pooled ammo bars, level-up icons
 * and ground decals. Setup colours the widgets with the player's colour and treats local human
 * controllers and other players differently. It then detaches the HUD from the avatar and
 * subscribes to match-state, resource, level-up and avatar-state events. Those events show or hide
 * the camera-facing panel and feed the bars through swappable delegates. LateUpdate moves the
 * detached HUD to the avatar each frame. OnDestroy undoes the subscriptions.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
	public class HeroHud_AllStats : AvatarHud
	{
		/// <summary>
		/// Ammo bars form a pool: the active bars are stacked here, and hidden bars wait in
		/// _inactiveBars so they can be reused before any new one is instantiated.
		/// </summary>
		Stack<GameObject> _ammoBars = new Stack<GameObject>();
		Stack<GameObject> _inactiveBars = new Stack<GameObject>();
		float _currentAmmo;

		[Header("References")]
		public RectTransform faceCamHud;
		public RectTransform faceCamHudBottom;
		public Transform rootBoneSprite;
		public Transform rootHud;

		public Render.Decal baseDecal;
		public Render.Decal arrowDecal;

		[Header("Ammo")]
		public RectTransform ammoBarParent;
		public GameObject ammoBarPrefab;

		[Header("Resources")]
		public Image rageBar;
		public Image abilityBar;
		public Lifebar healthBar;
		public GameObject rageFrame;
		public GameObject abilityFrame;
		public Image rageButtonIndicator;
		public Image abilityButtonIndicator;

		[Header("Extra Icons")]
		public HudExtraIcon extraIconPrefab;
		public RectTransform extraIconsParent;

		[Header("Tweening")]
		public UI.TweenAnimator tweenAnimator;

		public int maxCharacterCount = 16;
		[Header("Nameplate")]
		public TMP_Text nameText;
		public Image nameplateTextBg;
		public Image teamplateBg;
		public UIBehaviour[] nameplateLayputControllers;

		[Header("Properties")]
		public float rootBoneSpriteOffset = 0.3f;
		public float controllerDirLerpValue = 0.6f;
		public float remoteNameAlpha = 0.6f;
		public float remoteBgAlpha = 0.35f;
		public float localBgAlpha = 0.85f;
		public AnimationCurve lifebarDelayCurve;
		public Color team1Color = Color.blue;
		public Color team2Color = Color.red;
		public Texture remoteTex;

		GameObject _baseSprite;
		/// <summary>
		/// The last health ratio, starting full. A lower incoming ratio counts as damage and
		/// replays the tween.
		/// </summary>
		float _ratio = 1;
		Vector3 initRootHudPos;

		/// <summary>
		/// OnResourceChanged calls these delegates rather than the update methods directly. The
		/// visibility setters swap in no-op lambdas, so hidden bars ignore updates without any
		/// extra checks.
		/// </summary>
		System.Action<float> _updateHP;
		System.Action<float> _updateAbility;
		System.Action<float> _updateRage;
		HeroController _controller;

		bool _abilityVisible = true;
		bool _hpVisible = true;
		bool _rageVisible = true;

		/// <summary>
		/// Keyed by level-up condition id, so each condition gets at most one icon.
		/// </summary>
		Dictionary<int, HudExtraIcon> _extraIcons;

		/// <summary>
		/// Turning HP off only stops updates, whereas the rage and ability setters also hide their
		/// frames.
		/// </summary>
		public bool HPVisible
		{
			get { return _hpVisible; }
			set
			{
				_hpVisible = value;
				if (_hpVisible) _updateHP = UpdateHp;
				else _updateHP = (a) => { };
			}
		}
		public bool RageVisible
		{
			get { return _rageVisible; }
			set
			{
				_rageVisible = value;
				if (_rageVisible) _updateRage = UpdateRage;
				else
				{
					_updateRage = (a) => { };
					rageFrame.SetActive(false);
				}
			}
		}
		public bool AbilityVisible
		{
			get { return _abilityVisible; }
			set
			{
				_abilityVisible = value;
				if (_abilityVisible) _updateAbility = UpdateAbility;
				else
				{
					_updateAbility = (a) => { };
					abilityFrame.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Changing the value grows or shrinks the visible ammo bars to match. Example: going from
		/// 3 to 5 reactivates two pooled bars, or instantiates new ones when the pool is empty.
		/// Going from 5 to 2 hides three bars and returns them to the pool.
		/// </summary>
		public float CurrentAmmo
		{
			get { return _currentAmmo; }
			set
			{
				if (_currentAmmo == value) return;
				_currentAmmo = value;

				if (value > _ammoBars.Count)
				{
					var prevCount = _ammoBars.Count;
					for (int i = 0; i < value - prevCount; i++)
					{
						GameObject go = _inactiveBars.Count > 0 ? _inactiveBars.Pop() : null;
						if (ReferenceEquals(go, null))
							go = Instantiate(ammoBarPrefab, ammoBarParent);

						go.SetActive(true);
						_ammoBars.Push(go);
					}
				}
				else
				{
					var prevCount = _ammoBars.Count;
					for (int i = 0; i < prevCount - value; i++)
					{
						GameObject go = _ammoBars.Count > 0 ? _ammoBars.Pop() : null;
						// Stops early once no active bars remain.
						if (go == null) return;

						go.SetActive(false);
						_inactiveBars.Push(go);
					}
				}
			}
		}

		/// <summary>
		/// Setting the three visibility properties here makes every update delegate non-null before
		/// Setup subscribes to resource changes.
		/// </summary>
		private void Awake()
		{
			if (ammoBarPrefab != null) ammoBarPrefab.SetActive(false);

			rootBoneSprite.gameObject.SetActive(true);
			_extraIcons = new Dictionary<int, HudExtraIcon>();

			HPVisible = true;
			RageVisible = true;
			AbilityVisible = true;
		}

		public override void Setup()
		{
			base.Setup();
			initRootHudPos = rootHud.transform.localPosition;

			var c = _avatar.PlayerCharacter.RoomPlayer.Description.color;

			_baseSprite = rootBoneSprite.gameObject;
			_baseSprite.transform.localPosition = Vector3.zero;
			_baseSprite.transform.localRotation = Quaternion.identity;

			// Only a local human controller gets a HeroController for steering the direction
			// sprite, a Rewired player for the glyph override chosen by the player's localId, and
			// an opaque nameplate. Other avatars get the remote decal texture, no arrow and
			// translucent name colours.
			if (_avatar.AvatarState.isController && _avatar.AvatarState.player.character.RoomPlayer.IsHuman())
			{
				_controller = HeroController.Get(_avatar.PlayerCharacter);

				var glpyhInputOverride = GetComponent<GlyphInputModeOverride>();
				if (glpyhInputOverride)
				{
					var p = Rewired.ReInput.players.GetPlayer(_avatar.AvatarState.player.character.RoomPlayer.Description.localId);
					glpyhInputOverride.SetPlayer(p);
				}

				nameplateTextBg.color = c.WithA(localBgAlpha);
				nameText.color = Color.black;
			}
			else
			{
				baseDecal.texture = remoteTex;
				arrowDecal.gameObject.SetActive(false);

				nameplateTextBg.color = c.WithA(remoteBgAlpha);
				nameText.color = Color.black.WithA(remoteNameAlpha);
			}

			baseDecal.ColorableColor = c;

			tweenAnimator.ColorableColor = c.WithA(0);
			healthBar.lifeBar.color = c;

			// Seeds the bars at empty rage, a finished cooldown and full health.
			UpdateRage(0);
			UpdateAbility(1);
			UpdateHp(1);

			var playerName = _avatar.AvatarState.player.character.RoomPlayer.Description.name;
			// Campaign modes and players without names show the hero's localized name instead.
			if (string.IsNullOrEmpty(playerName) || GameManagers.Match.Mode is TalviNix.Progression.ICampaignMode)
			{
				var heroParams = GameManagers.Characters.GetPlayerCharacter(
					_avatar.AvatarState.player.character.RoomPlayer).Parameters as HeroParameters;
				playerName = LocalizationManager.Instance.TryGetLocalizedText(heroParams.heroName);
			}
			// Names longer than maxCharacterCount are cut. Example: with 16, a 20-character name
			// keeps its first 16 characters plus an ellipsis.
			nameText.text = _Elipsis(playerName);

			teamplateBg.gameObject.SetActive(false);
			var matchWithTeamScore = GameManagers.Match.Mode as IMatchWithTeamScore;
			if (matchWithTeamScore != null && matchWithTeamScore.ShowTeamBanners)
			{
				// Team id 1 gets team1Color, and every other team id gets team2Color.
				teamplateBg.color = _avatar.PlayerCharacter.RoomPlayer.TeamId == 1 ? team1Color : team2Color;
				teamplateBg.gameObject.SetActive(true);
			}

			// Si no estoy en PLAY no actualizo...
			if (GameManagers.Match.GetStateServer() != MatchManager.State.PLAY)
				faceCamHud.gameObject.SetActive(false);

			// The rage bar takes the selectable gadget's colour when the hero has a gadget, and
			// the ability bar takes the player colour when the hero has an ability item.
			if (((HeroAvatar)_avatar).SelectableGadget != null)
			{
				rageBar.color = ((HeroAvatar)_avatar).SelectableGadget.GetColor();
				rageButtonIndicator.color = ((HeroAvatar)_avatar).SelectableGadget.GetColor();
			}

			if (((HeroAvatar)_avatar).AbilityItem != null)
			{
				abilityBar.color = c;
				abilityButtonIndicator.color = c;
			}

			rageButtonIndicator.gameObject.SetActive(false);
			abilityButtonIndicator.gameObject.SetActive(false);

			// Applies the current server state once, because the subscription below only reacts to
			// later changes.
			_CheckMatchState(GameManagers.Match.GetStateServer());

			// Detaching from the avatar keeps the HUD out of the avatar's rotation and scale;
			// LateUpdate then copies the avatar's position every frame instead.
			transform.SetParent(null);
			GameManagers.Match.OnStateChanged += _CheckMatchState;
			_avatar.AvatarState.OnResourceChanged += OnResourceChanged;
			GameManagers.Events.RegisterCallback("LvlUp", _OnLevelUp);

			_avatar.AvatarState.stateEventsChannel.AddListener(OnAvatarStateChange);
			StartCoroutine(RunNextFrame(() =>
			{
				// Algunos tienen layoututilities que lo necesitan para funcionar en el primer frame, es alentador pero bueno
				for (int i = nameplateLayputControllers.Length - 1; i >= 0; i--)
					nameplateLayputControllers[i].enabled = false;
			}));
		}

		/// <summary>
		/// A negative maxCharacterCount makes every name longer than it, and Mathf.Max turns the
		/// cut into Substring(0, 0), so only the ellipsis remains.
		/// </summary>
		string _Elipsis(string source)
		{
			return source.Length > maxCharacterCount ? source.Substring(0, Mathf.Max(0, maxCharacterCount)) + "…" : source;
		}

		/// <summary>
		/// Only event id 0 carrying AvatarStateEventData is handled. Alive shows the panel and
		/// resets its tweens, and Dead hides it.
		/// </summary>
		void OnAvatarStateChange(int arg1, IEventData arg2)
		{
			if (arg1 == 0)
			{
				var stateData = arg2 as AvatarStateEventData;
				if (stateData == null) return;

				switch (stateData.state)
				{
					case AvatarState.State.Alive:
						faceCamHud.gameObject.SetActive(true);
						tweenAnimator.RestoreDefaults();
						break;
					case AvatarState.State.Dead:
						faceCamHud.gameObject.SetActive(false);
						break;
				}
			}
		}

		void LateUpdate()
		{
			if (_avatar == null) return;
			transform.position = _avatar.transform.position;
			// The HUD root sits above the avatar at the root bone's world height plus the offset.
			// Example: a root bone at y 1.2 with offset 0.3 gives 1.5.
			rootHud.localPosition = Vector3.up * (rootBoneSpriteOffset + _avatar.Geometry.rootBone.position.y);

			if (rootBoneSprite != null)
			{
				rootBoneSprite.transform.position = _avatar.transform.position;
				// The lerp factor scales with frame time, so it eases toward the controller
				// direction. Example: 0.6 at 60 fps moves about 1% of the way each frame.
				if (_controller != null)
				{
					// El sprite mira hacia la direccion del controller...
					rootBoneSprite.transform.rotation = Quaternion.Lerp(
						rootBoneSprite.transform.rotation, Quaternion.LookRotation(_controller.Direction, transform.up),
						controllerDirLerpValue * Time.deltaTime);
				}
				else
				{
					rootBoneSprite.transform.rotation = Quaternion.identity;
				}
			}

			// Camaras...
			if (GameCamera.instance)
				GameCamera.instance.FaceMe(faceCamHud);
			if (GameCamera.instance)
				GameCamera.instance.FaceMe(faceCamHudBottom);
		}

		/// <summary>
		/// Match events are removed only while a match manager still exists, and avatar listeners
		/// only while the avatar does.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= _CheckMatchState;
				GameManagers.Events.UnregisterCallback("LvlUp", _OnLevelUp);
			}

			if (_avatar)
			{
				_avatar.AvatarState.stateEventsChannel.RemoveListener(OnAvatarStateChange);

				if (_avatar.AvatarState)
					_avatar.AvatarState.OnResourceChanged -= OnResourceChanged;
			}
		}

		/// <summary>
		/// Each bar receives current divided by max. The ability bar is fed by the base cooldown
		/// resource.
		/// </summary>
		protected void OnResourceChanged(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
		{
			switch (resource)
			{
				case AvatarState.Resource.HitPoints:
					_updateHP(current / max);
					break;
				case AvatarState.Resource.Rage:
					_updateRage(current / max);
					break;
				case AvatarState.Resource.Cooldown_Base:
					_updateAbility(current / max);
					break;
			}
		}

		/// <summary>
		/// For the local human controller only, a full bar (exactly 1 after clamping) swaps the
		/// frame for the button indicator.
		/// </summary>
		void UpdateRage(float ratio)
		{
			ratio = Mathf.Clamp01(ratio);
			rageBar.fillAmount = ratio;

			if (_avatar.AvatarState.isController && _avatar.AvatarState.player.character.RoomPlayer.IsHuman())
			{
				if (ratio == 1)
				{
					if (!rageButtonIndicator.gameObject.activeSelf)
						rageButtonIndicator.gameObject.SetActive(true);
					rageFrame.SetActive(false);
				}
				else
				{
					if (rageButtonIndicator.gameObject.activeSelf)
						rageButtonIndicator.gameObject.SetActive(false);
					rageFrame.SetActive(true);
				}
			}
		}

		void UpdateAbility(float ratio)
		{
			ratio = Mathf.Clamp01(ratio);
			// The fill is inverted so that a finished cooldown shows a full bar. Example: 3 of 10
			// gives ratio 0.3 and fill 0.7.
			abilityBar.fillAmount = 1 - ratio;

			if (_avatar.AvatarState.isController && _avatar.AvatarState.player.character.RoomPlayer.IsHuman())
			{
				// A cooldown ratio of 0 means the ability is ready, so the button indicator
				// replaces the frame.
				if (ratio == 0)
				{
					if (!abilityButtonIndicator.gameObject.activeSelf)
						abilityButtonIndicator.gameObject.SetActive(true);
					abilityFrame.SetActive(false);
				}
				else
				{
					if (abilityButtonIndicator.gameObject.activeSelf)
						abilityButtonIndicator.gameObject.SetActive(false);
					abilityFrame.SetActive(true);
				}
			}
		}

		void UpdateHp(float ratio)
		{
			if (healthBar)
			{
				// Dañado, otra animacion
				if (_ratio > ratio)
				{
					// The tween is stopped before replaying it, so repeated hits restart the
					// damage animation.
					tweenAnimator.Stop();
					tweenAnimator.Play(false);
				}

				_ratio = ratio;
				// The health bar's delay comes from the curve evaluated at the new ratio, so the
				// delay can differ with remaining health.
				healthBar.delayTime = lifebarDelayCurve.Evaluate(ratio);
				healthBar.UpdateLevel(ratio);
			}
		}

		/// <summary>
		/// The camera-facing panel is visible only in PLAY, and each entry to PLAY resets its
		/// tweens.
		/// </summary>
		void _CheckMatchState(MatchManager.State state)
		{
			if (state == MatchManager.State.PLAY)
			{
				faceCamHud.gameObject.SetActive(true);
				tweenAnimator.RestoreDefaults();
			}
			else faceCamHud.gameObject.SetActive(false);
		}

		/// <summary>
		/// Ignores payloads that are not level-up data, conditions marked invisible, and level-ups
		/// belonging to other players.
		/// </summary>
		void _OnLevelUp(IEventData obj)
		{
			var data = obj as Events.LevelUpEventData;
			if (data == null) return;

			var conditionInfo = GameManagers.LevelUp.GetLevelUpData(data.levelUpConditionId);
			// Si no es visible o no es mi d ataa...
			if (!conditionInfo.visible || data.player != _avatar.AvatarState.player.character.RoomPlayer) return;

			HudExtraIcon extraIcon;
			// A repeat level-up for the same condition updates the existing icon with the new
			// level instead of adding another icon.
			if (_extraIcons.TryGetValue(data.levelUpConditionId, out extraIcon))
			{
				extraIcon.Setup(conditionInfo.levelUpIcon, conditionInfo.levelUpColor, data.levelUpConditionId, data.levelUpConditionLevel);
			}
			else
			{
				extraIcon = Instantiate(extraIconPrefab, extraIconsParent);
				extraIcon.gameObject.SetActive(true);
				extraIcon.Setup(conditionInfo.levelUpIcon, conditionInfo.levelUpColor, data.levelUpConditionId, data.levelUpConditionLevel);
				_extraIcons.Add(data.levelUpConditionId, extraIcon);
			}
		}

		/// <summary>
		/// Yields one frame and then runs the action if it is not null. Setup uses it so the layout
		/// controllers run for one frame before being disabled.
		/// </summary>
		internal static IEnumerator RunNextFrame(System.Action onAction)
		{
			yield return null;
			onAction?.Invoke();
		}
	}
}
