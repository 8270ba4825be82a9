/*
 * Drives the local match HUD: the boss's life, rage and gadget cooldown widgets, the hero life
 * pool bar, and respawn buttons that follow dead local heroes on screen. Register hooks in each
 * avatar state. The boss branch reads the gadget rage costs and listens for upgrade events, while
 * each human-controlled hero gets its own respawn button. OnResourceChanged stores rage, cooldown
 * and hit-point values. LateUpdate then runs LocalCdUpdate every frame, which counts the stored
 * cooldowns down so the timers tick between updates. Rage blinking runs as a coroutine for as long
 * as the boss rages or its special attack plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using Rewired;
using TalviNix.Game;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class MatchHudLocal : MatchHud
    {
        [Header("Colors")]
        public Color bossNormalColor;
        public Color vikingsNormalColor;

        public Color bossUpgradeColor;

        public Color bossRageColor;
        public Color bossRageBlinkColor;
        public Color bossRageBorderColor;
        public Color bossRageBorderBlinkColor;

        [Header("Fine Tuning")]
        public float upgradeRefillTime = 0.8f;
        public float hudShakeMidRage = 0.5f;
        public float hudShakeFullRage = 0.8f;
        public float rageBlinkTimeframe = 0.2f;
        public int announcerShowThreshold = 6;
        public float endGameTime = 3f;

        [Header("HUD Elements")]
        public Image bossIcon;
        /// <summary>
        /// Modifier HUD entries keyed by effect; Unregister(ModifierEffect) destroys an entry's
        /// GameObject and removes its key.
        /// </summary>
        Dictionary<ModifierEffect, ModifierHudEntry> _modifierEntries = new Dictionary<ModifierEffect, ModifierHudEntry>();

        [Space]
        [Header("Boss Gadgets")]
        public Image mapHazardsTimer;
        public Image primaryGadgetTimer;
        public Image secondaryGadgetTimer;
        public Image bossrageTimer;

        public Animator mapHazardsAnim;
        public Animator primaryGadgetAnim;
        public Animator secondaryGadgetAnim;
        public Animator bossrageAnim;

        public TMPro.TMP_Text mapHazardsTimerText;
        public TMPro.TMP_Text primaryGadgetTimerText;
        public TMPro.TMP_Text secondaryGadgetTimerText;

        public GameObject mapHazardsPrompt;
        public GameObject primaryGadgetPrompt;
        public GameObject secondaryGadgetPrompt;
        public GameObject bossrageIconPrompt;
        public GameObject bossrageIconPromptSec;

        /// <summary>
        /// Starts at 0.5, but Awake replaces it with bossLifebar.delayTime; hit-point updates use
        /// it as the bar's decrease time.
        /// </summary>
        float _bossRefillTime = 0.5f;
        /// <summary>
        /// Defaults until Register reads the boss gadgets' RageCost; LocalCdUpdate divides current
        /// rage by these, so rage 100 against a cost of 400 fills a quarter of the timer.
        /// </summary>
        float _gadget1RageCost = 200;
        float _gadget2RageCost = 400;
        /// <summary>
        /// Highest life pool count seen so far; starting at 1 keeps the divisor above zero. Counts
        /// of 5 then 3 give a bar level of 3/5 = 0.6.
        /// </summary>
        int _maxLives = 1;

		[Header("Viking Lives")]
		public Lifebar vikingsLifebar;
		public TMPro.TMP_Text lifePoolCount;

		[Header("References")]
		public Lifebar bossLifebar;
		public Lifebar bossRagebar;

        [Space]
        public GameObject respawnButton;
        public GameObject bossragePrompt;

        [Space]
		public CanvasGroup canvasGroup;

		public TalviNix.Gameplay.PositionWobbleAction wobbleAction;
		public TalviNix.Gameplay.PositionWobbleAction vikingWobbleAction;

        public GlyphInputModeOverride bossGlyphsOverride;

		protected BossAvatarState _bossAvatarState;
		
        // Respawn buttons
        Dictionary<AvatarState, RectTransform> _respawnButtons;
        /// <summary>
        /// Dead heroes whose respawn button is showing; OnUpdate moves only these buttons. An entry
        /// leaves on a respawn request, on a return to Alive, or at match end.
        /// </summary>
        List<AvatarState> _heroStates;

        RectTransform _bossragePromptRect;

        Coroutine _rageBlinkRoutine;
        Coroutine _cdsRoutine;

        /// <summary>
        /// Local copies of the boss cooldowns, set by OnResourceChanged and counted down every
        /// frame by LocalCdUpdate so the HUD timers tick between resource updates.
        /// </summary>
        float _localHazCd;
        float _localGad_1Cd;
        float _localGad_2Cd;

        /// <summary>
        /// Maxima of the same cooldowns; a cooldown equal to its maximum is held there rather than
        /// counted down.
        /// </summary>
        float _localHazCdMax;
        float _localGad_1Max;
        float _localGad_2Max;

		/// <summary>
		/// 2 while the boss rages, 0 otherwise; the blink coroutine keeps looping while it is above
		/// 0.
		/// </summary>
		int _rageBarBlinkingLevel = 0;

        /// <summary>
        /// Set once by Upgrade; switches how hit points map onto the boss lifebar.
        /// </summary>
        bool _bossUpgraded = false;

        float _bossRageTimer;
        bool _cvsVisible = false;

        float _hazardRageCost;
        /// <summary>
        /// Latest boss rage, compared against each gadget's cost to decide whether its prompt and
        /// animator are on.
        /// </summary>
        float _currentBossRage;

        float _bossRageCost; // for minimal rage


		/// <summary>
		/// Resets the boss widgets to a neutral start before any avatar registers: life full, rage
		/// empty, gadget timers and texts cleared, prompts hidden and their animators off.
		/// </summary>
		protected override void Awake()
        {
            base.Awake();

            _respawnButtons = new Dictionary<AvatarState, RectTransform>();
            _heroStates = new List<AvatarState>();
            bossLifebar.UpdateLevel(1f);
            bossRagebar.UpdateLevel(0f);
            secondaryGadgetTimer.fillAmount = 0;

            primaryGadgetTimer.fillAmount = 0;

            mapHazardsTimer.fillAmount = 0;
            bossrageTimer.fillAmount = 0;

            secondaryGadgetPrompt.SetActive(false);

            primaryGadgetPrompt.SetActive(false);

            mapHazardsPrompt.SetActive(false);
            bossrageIconPrompt.SetActive(false);
            bossrageIconPromptSec.SetActive(false);

            mapHazardsTimerText.text = string.Empty;
            primaryGadgetTimerText.text = string.Empty;
            secondaryGadgetTimerText.text = string.Empty;

            // Hit-point refills reuse the bar's own delay; only Upgrade uses upgradeRefillTime
            // instead.
            _bossRefillTime = bossLifebar.delayTime;
            mapHazardsAnim.enabled = false;
            primaryGadgetAnim.enabled = false;
            secondaryGadgetAnim.enabled = false;
            bossrageAnim.enabled = false;

            canvasGroup.alpha = 1;
        }

        public override void OnActivate()
        {
            base.OnActivate();
        }

        /// <summary>
        /// Hooks one avatar state into the HUD; which setup runs depends on its exact runtime type.
        /// </summary>
        public override void Register(AvatarState avatarState)
        {
            base.Register(avatarState);

			// An exact type match, so a subclass of BossAvatarState would take the hero branch.
			if (avatarState.GetType() == typeof(BossAvatarState))
			{
				_bossAvatarState = (BossAvatarState)avatarState;
				if (_bossAvatarState.Params.bossIcon != null && bossIcon != null)
				{
					bossIcon.sprite = _bossAvatarState.Params.bossIcon;
				}
				bossRagebar.lifeBar.color = bossRageColor;
				
				bossLifebar.lifeBar.color = bossNormalColor;

				avatarState.stateEventsChannel.AddListener(_OnBossStateEvent);

                // Reads the rage costs from the boss gadgets; the casts throw if the avatar or a
                // gadget isn't of the expected type.
                _gadget1RageCost = ((BossGadget_Base)((BossAvatar)_bossAvatarState.avatar).PrimaryGadget).RageCost;
                _gadget2RageCost = ((BossGadget_Base)((BossAvatar)_bossAvatarState.avatar).SecondaryGadget).RageCost;
                _hazardRageCost = ((BossGadget_Base)((BossAvatar)_bossAvatarState.avatar).HazardActivator).RageCost;
                _bossRageCost = _bossAvatarState.Params.minRage;


                // Only a controlling, human boss player gets the rage prompt; otherwise the boss
                // glyph override is hidden.
                if (avatarState.player.isController && avatarState.player.character.RoomPlayer.IsHuman() && bossragePrompt) {
                    GameObject bossragePromptObj = Instantiate(bossragePrompt, transform);
                    _bossragePromptRect = bossragePromptObj.GetComponent<RectTransform>();
                    GlyphInputModeOverride glyphsOverride = bossragePromptObj.GetComponent<GlyphInputModeOverride>();
                    if (glyphsOverride) {
                        // The HUD's boss glyph override and the prompt's own override get the same
                        // Rewired player, found by the room player's local id.
                        Rewired.Player rePlayer = ReInput.players.GetPlayer(avatarState.player.character.RoomPlayer.Description.localId);
                        bossGlyphsOverride.SetPlayer(rePlayer);
                        glyphsOverride.SetPlayer(rePlayer);
                    }
                    // The prompt starts hidden; _bossRageTimer takes the special attack time of
                    // the boss's weapon from the match parameters.
                    bossragePromptObj.gameObject.SetActive(false);
                    _bossRageTimer = MatchMode.Parameters.GetBossWeapon(_bossAvatarState.avatar.Weapon.parameters.name).SpecialAttackTime;
                } else {
                    bossGlyphsOverride.Hide();
                }
			}
			else
			{
				// Any non-boss state lands here, and each one reapplies the vikings bar colour.
				vikingsLifebar.lifeBar.color = vikingsNormalColor;

                if (avatarState.player.isController)
                {
                    if (avatarState.player.character.RoomPlayer.IsHuman())
                    {
                        var playerDesc = avatarState.player.character.RoomPlayer.Description;
                        // A button is made only for a human controller that has a player
                        // description, and only when a respawn prefab is set; other heroes never
                        // get one.
                        if (playerDesc != null && respawnButton)
                        {
                            GameObject respawnButtonObject = GameObject.Instantiate(respawnButton, transform);
                            RectTransform respawnButtonTransform = respawnButtonObject.GetComponent<RectTransform>();
                            GlyphInputModeOverride glyphsOverride = respawnButtonObject.GetComponent<GlyphInputModeOverride>();
                            if ( glyphsOverride ) {
                                Rewired.Player rePlayer = ReInput.players.GetPlayer(avatarState.player.character.RoomPlayer.Description.localId);
                                glyphsOverride.SetPlayer(rePlayer);
                            }
							// The closure captures this avatar state, so a click requests that
							// hero's respawn.
							respawnButtonObject.GetComponent<Button>().onClick.AddListener(() => OnHeroRespawn(avatarState));
                            respawnButtonObject.GetComponent<UIButton>().SetInputPlayer(ReInput.players.GetPlayer(playerDesc.localId));
                            // Hidden until OnAvatarStateChanged sees this hero die.
                            respawnButtonObject.SetActive(false);

                            // Dictionary.Add throws if the same state is registered again while
                            // its entry still exists.
                            _respawnButtons.Add(avatarState, respawnButtonTransform);
                        }
                    }
                }

            }

            // Every registered state, boss included, reports its life state changes here.
            avatarState.OnStateChanged += OnAvatarStateChanged;
        }

        /// <summary>
        /// Undoes Register: removes the state listener, and also the boss event listener or a
        /// hero's respawn button.
        /// </summary>
        public override void Unregister(AvatarState avatarState)
        {
            base.Unregister(avatarState);

			avatarState.OnStateChanged -= OnAvatarStateChanged;

            if (avatarState.GetType() == typeof(BossAvatarState))
            {
                avatarState.stateEventsChannel.RemoveListener(_OnBossStateEvent);
            }
            else if (avatarState.GetType() == typeof(HeroAvatarState))
            {
                // Heroes without a button, or whose button was cleared at match end, have no entry
                // here and are skipped.
                if (_respawnButtons.ContainsKey(avatarState))
                {
                    if (_respawnButtons[avatarState].gameObject != null)
                    {
                        Destroy(_respawnButtons[avatarState].gameObject);
                    }

                    _respawnButtons.Remove(avatarState);
                }
            }
        }

        public override void Unregister(ModifierEffect modifier)
        {
            base.Unregister(modifier);

            if (_modifierEntries == null || !_modifierEntries.ContainsKey(modifier))
                return;

            Destroy(_modifierEntries[modifier].gameObject);
            _modifierEntries.Remove(modifier);
        }

		protected override void OnUpdate()
        {
			base.OnUpdate();

			// Keeps each dead hero's respawn button pinned over that hero.
			for (int i = 0; i < _heroStates.Count; ++i)
			{
				if (_heroStates[i] != null && _respawnButtons.TryGetValue(_heroStates[i], out var respawnButton))
				{
					// Viewport coordinates run from 0 to 1 across the screen, so setting both
					// anchors to that point places the button there; a hero at screen centre gives
					// (0.5, 0.5). The Vector2 conversion drops the z value.
					Vector2 charTagPos = GameCamera.instance.Cam.WorldToViewportPoint(_heroStates[i].avatar.Geometry.rootBone.transform.position);
					respawnButton.anchorMin = charTagPos;
					respawnButton.anchorMax = charTagPos;
				}
			}
        }

        void LateUpdate() {
            // LocalCdUpdate reads GameManagers.Match, so the countdown waits until the match and
            // room managers exist.
            if (GameManagers.Match == null || GameManagers.Room == null) {
                return;
            }

            LocalCdUpdate();
        }

        void OnAvatarStateChanged(AvatarState avatarState) {

			switch(avatarState.CurrentState)
			{
				case AvatarState.State.Dead:
                    // A button appears only for a human controller whose match mode allows a
                    // respawn request, and only if Register made one.
                    if (avatarState.isController && avatarState.player.character.RoomPlayer.IsHuman() && GameManagers.Match.Mode.CanRequestRespawn(avatarState)) {
                        if (_respawnButtons.TryGetValue(avatarState, out var respawnButton))
                        {
                            respawnButton.gameObject.SetActive(true);
                            _heroStates.Add(avatarState);
                        }
                    }

				break;
				case AvatarState.State.Alive:
                    // On coming back alive, the hero stops being tracked and its button is hidden.
                    if (_heroStates.Contains(avatarState))
                    {
                        _heroStates.Remove(avatarState);
                    }

					if (_respawnButtons.ContainsKey(avatarState))
					{
                        _respawnButtons[avatarState].gameObject.SetActive(false);
					}
				break;
			}


		}

        public void OnHeroRespawn(AvatarState state)
        {
            (state as HeroAvatarState).RequestRespawn();
            // Tracking stops at once, so OnUpdate no longer moves the button; the button itself is
            // hidden when the hero turns Alive.
            _heroStates.Remove(state);
        }

        /// <summary>
        /// Blinks the rage bar, wobbles the HUD and shows the rage prompt while the boss rages or
        /// its special attack plays, then restores them.
        /// </summary>
        IEnumerator _RageBlinkRoutine(float time) {

            bool toggle = false;
            float t = 0;
            wobbleAction.Run();
            bossrageAnim.enabled = true;
            bossrageIconPrompt.SetActive(true);
            bool rageAttackSecTrig = false;
            bool rageAttack = false;
            // Re-checked each frame, so the loop outlives the rage itself while the special attack
            // action is still playing.
            while(_rageBarBlinkingLevel > 0 || rageAttackSecTrig || rageAttack)
            {
                rageAttack = (_bossAvatarState.avatar.Weapon.IsActionPlaying((int)BossWeapon.WeaponAction.SpecialAttack));
                // Flips the blink direction every rageBlinkTimeframe seconds and restarts t.
                if (t > rageBlinkTimeframe) {
                    toggle = !toggle;
                    t = 0;
                }
                
                
                // Lerp's t only reaches about rageBlinkTimeframe before resetting. With 0.2, the
                // colour moves about a fifth of the way toward the other colour in each phase
                // before the direction swaps.
                bossRagebar.lifeBar.color = Color.Lerp(toggle ? bossRageBlinkColor : bossRageColor, !toggle ? bossRageBlinkColor : bossRageColor, t);
                // Once the special attack plays, the secondary prompt replaces the first one.
                if (rageAttack) {
                    bossrageIconPrompt.SetActive(false);
                    bossrageIconPromptSec.SetActive(true);
                }
                    
                t += Time.deltaTime;
                
				yield return null;

            }
            // After the loop, the main prompt stays only if the boss is still raging.
            bossrageTimer.fillAmount = 0;
            bossrageIconPrompt.SetActive(_bossAvatarState.IsRaging);
            bossrageIconPromptSec.SetActive(false);
            bossrageAnim.enabled = false;
            wobbleAction.Stop();
            bossRagebar.lifeBar.color = bossRageColor;

        }
            
        protected override void OnMatchStateChanged(MatchManager.State state) {
            base.OnMatchStateChanged(state);

			// At match end every respawn button is destroyed and both collections are emptied, so
			// a later Unregister finds no entry and destroys nothing twice.
			if (state == MatchManager.State.END)
			{
                foreach (var keyValue in _respawnButtons)
                {
                    keyValue.Value.gameObject.SetActive(false);
                    Destroy(keyValue.Value.gameObject);
                }
                _respawnButtons.Clear();
                _heroStates.Clear();
			}
        }

		protected override void OnResourceChanged(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
		{
			base.OnResourceChanged(avatarState, resource, previous, current, max);

			
			switch (resource)
            {
                case AvatarState.Resource.Rage:
                    if (avatarState.GetType() == typeof(BossAvatarState))
                    {
						if (bossRagebar)
						{
							// The rage bar shows current over max rage.
							bossRagebar.UpdateLevel((float)current / max);
						}

                        bossrageIconPrompt.SetActive(_bossAvatarState.IsRaging);

                        // The rage timer fills toward the minimum rage points: 150 of 300 gives
                        // 0.5, and anything above 300 stays at 1.
                        bossrageTimer.fillAmount = Mathf.Clamp01(current / avatarState.minRagePoints);

                        _currentBossRage = current;

						if (avatarState.IsRaging)
						{
							// Only the move into rage (level below 2) starts the blink, so rage
							// updates while already raging don't restart it.
							if ( _rageBarBlinkingLevel < 2 )
							{
								_rageBarBlinkingLevel = 2;

								// Stopping the previous routine first keeps a single blink
								// coroutine running.
								if (_rageBlinkRoutine!=null)
									StopCoroutine(_rageBlinkRoutine);
								_rageBlinkRoutine = StartCoroutine(_RageBlinkRoutine(rageBlinkTimeframe / 2.0f));
							}
						}
                        else
                        {
							// Dropping to 0 lets the running coroutine leave its loop on a later
							// frame, unless the special attack is still playing.
							_rageBarBlinkingLevel = 0;
						}
					}
                    break;

                case AvatarState.Resource.Cooldown_Base:
                    if (avatarState.GetType() == typeof(BossAvatarState)) {
                        // Stores the hazard cooldown for LocalCdUpdate. At zero the icon shows
                        // full, and its prompt appears only when current rage covers the hazard
                        // cost.
                        _localHazCd = current;
                        _localHazCdMax = max;
                        if (Mathf.Approximately(_localHazCd, 0))
                        {
							mapHazardsTimer.fillAmount = 1;
							mapHazardsTimerText.text = string.Empty;
							mapHazardsPrompt.gameObject.SetActive(_currentBossRage >= _hazardRageCost);
                            mapHazardsAnim.enabled = true;
                        } else {
                            mapHazardsAnim.enabled = false;
                        }
                    }
                    break;

				case AvatarState.Resource.Cooldown_Extra_0:
                    if (avatarState.GetType() == typeof(BossAvatarState)) {
                        // Same handling as the hazard cooldown, for the primary gadget.
                        _localGad_1Cd = current;
                        _localGad_1Max = max;

                        if (Mathf.Approximately(_localGad_1Cd, 0))
                        {
							primaryGadgetTimer.fillAmount = 1;
							primaryGadgetTimerText.text = string.Empty;
							primaryGadgetPrompt.gameObject.SetActive(_currentBossRage >= _gadget1RageCost);
                            primaryGadgetAnim.enabled = true;
                        } else {
                            primaryGadgetAnim.enabled = false;
                        }
                    }

                    break;

                case AvatarState.Resource.Cooldown_Extra_1:
                    if (avatarState.GetType() == typeof(BossAvatarState)) {
                        // Same handling again, for the secondary gadget.
                        _localGad_2Cd = current;
                        _localGad_2Max = max;

                        if (Mathf.Approximately(_localGad_2Cd,0))
                        {
							secondaryGadgetTimer.fillAmount = 1;
							secondaryGadgetTimerText.text = string.Empty;
							secondaryGadgetPrompt.gameObject.SetActive(_currentBossRage >= _gadget2RageCost);
                            secondaryGadgetAnim.enabled = true;
                        } else {
                            secondaryGadgetAnim.enabled = false;
                        }
                    }
                    break;

                case AvatarState.Resource.HitPoints:
                    if (avatarState.GetType() == typeof(BossAvatarState))
                    {
                        // Before the upgrade, the bar shows only the hit points above
                        // UpgradeThresholdValue: max 1000, threshold 400 and current 700 give
                        // 300/600 = 0.5. At or below the threshold, this branch leaves the bar
                        // alone. After the upgrade, it shows current over the threshold, so 200
                        // gives 200/400 = 0.5.
                        if (_bossUpgraded)
                        {
							bossLifebar.timeToDecrease = _bossRefillTime;
							bossLifebar.UpdateLevel(current / _bossAvatarState.UpgradeThresholdValue);
						}
                        else
                        {
                            if (current > _bossAvatarState.UpgradeThresholdValue)
                            {
								bossLifebar.timeToDecrease = _bossRefillTime;
								bossLifebar.UpdateLevel((current - _bossAvatarState.UpgradeThresholdValue) / (max - _bossAvatarState.UpgradeThresholdValue));
							}
                        }
                    }

					break;
			}
		}

		/// <summary>
		/// Runs once: recolours the boss bar, refills it to newHpRatio over upgradeRefillTime, and
		/// swaps in the upgraded icon if both it and bossIcon exist.
		/// </summary>
		protected virtual void Upgrade(float newHpRatio)
		{
			if (!_bossUpgraded)
			{
                bossLifebar.lifeBar.color = bossUpgradeColor;
                bossLifebar.timeToDecrease = upgradeRefillTime;
                bossLifebar.UpdateLevel(newHpRatio);
                if (_bossAvatarState.Params.upgradeBossIcon != null && bossIcon != null)
                {
                    bossIcon.sprite = _bossAvatarState.Params.upgradeBossIcon;
                }

				_bossUpgraded = true;
			}
		}

        /// <summary>
        /// Counts down the three local cooldowns and redraws their widgets; it does nothing outside
        /// the PLAY state.
        /// </summary>
        void LocalCdUpdate() {
            if (GameManagers.Match.GetState() != MatchManager.State.PLAY) {
                return;
            }
            

            // A cooldown sitting at its maximum is held there rather than counted; otherwise it
            // drops by the frame time, clamped at 0.
            if (!Mathf.Approximately(_localGad_2Cd, _localGad_2Max))
            {
                _localGad_2Cd = Mathf.Max(0, _localGad_2Cd - Time.deltaTime);
            }

            // Ready: no text, and the fill shows rage over cost. The prompt and animator come on
            // once rage covers the cost, so rage 100 against a cost of 400 fills a quarter with
            // both off.
            if (Mathf.Approximately(_localGad_2Cd,0)) {
                secondaryGadgetTimerText.text = string.Empty;
                secondaryGadgetPrompt.gameObject.SetActive(_currentBossRage >= _gadget2RageCost);
                secondaryGadgetAnim.enabled = _currentBossRage >= _gadget2RageCost;
                secondaryGadgetTimer.fillAmount = Mathf.Clamp01(_currentBossRage/_gadget2RageCost);
            } else if(Mathf.Approximately(_localGad_2Cd, _localGad_2Max))
            {
                secondaryGadgetTimerText.text = string.Empty;
                secondaryGadgetPrompt.gameObject.SetActive(false);
                secondaryGadgetAnim.enabled = false;
                secondaryGadgetTimer.fillAmount = 0;
            } else {
                secondaryGadgetTimer.fillAmount = 0;
                // Counting: the text shows whole seconds rounded up by adding 1 and truncating, so
                // 2.3 shows 3 and 0.4 shows 1. At its maximum, the earlier branch blanks the
                // widget instead.
                secondaryGadgetTimerText.text = ((int)(1f+_localGad_2Cd)).ToString();
                secondaryGadgetPrompt.gameObject.SetActive(false);
                secondaryGadgetAnim.enabled = false;
            }

            // The primary gadget goes through the same three states.
            if (!Mathf.Approximately(_localGad_1Cd, _localGad_1Max))
            {
                _localGad_1Cd = Mathf.Max(0, _localGad_1Cd - Time.deltaTime);
            }

            

            if (Mathf.Approximately(_localGad_1Cd,0)) {
                primaryGadgetTimerText.text = string.Empty;
                primaryGadgetPrompt.gameObject.SetActive(_currentBossRage >= _gadget1RageCost);
                primaryGadgetAnim.enabled = _currentBossRage >= _gadget1RageCost;
                primaryGadgetTimer.fillAmount = Mathf.Clamp01(_currentBossRage/_gadget1RageCost);
            } else if(Mathf.Approximately(_localGad_1Cd, _localGad_1Max))
            {
                primaryGadgetTimerText.text = string.Empty;
                primaryGadgetPrompt.gameObject.SetActive(false);
                primaryGadgetAnim.enabled = false;
                primaryGadgetTimer.fillAmount = 0;
            } else {
                primaryGadgetTimer.fillAmount = 0;
                primaryGadgetTimerText.text = ((int)(1f+_localGad_1Cd)).ToString();
                primaryGadgetPrompt.gameObject.SetActive(false);
                primaryGadgetAnim.enabled = false;
            }

            // So do the map hazards, measured against the hazard rage cost.
            if (!Mathf.Approximately(_localHazCd, _localHazCdMax))
            {
                _localHazCd = Mathf.Max(0, _localHazCd - Time.deltaTime);
            }

            if (Mathf.Approximately(_localHazCd,0)) {
                mapHazardsTimerText.text = string.Empty;
                mapHazardsPrompt.gameObject.SetActive(_currentBossRage >= _hazardRageCost);
                mapHazardsAnim.enabled = _currentBossRage >= _hazardRageCost;
                mapHazardsTimer.fillAmount = Mathf.Clamp01((_currentBossRage/_hazardRageCost));
            } else if (Mathf.Approximately(_localHazCd, _localHazCdMax))
            {
                mapHazardsTimerText.text = string.Empty;
                mapHazardsPrompt.gameObject.SetActive(false);
                mapHazardsAnim.enabled = false;
                mapHazardsTimer.fillAmount = 0;
            } else {
                mapHazardsTimer.fillAmount = 0;
                mapHazardsTimerText.text = ((int)(1f+_localHazCd)).ToString();
                mapHazardsPrompt.gameObject.SetActive(false);
                mapHazardsAnim.enabled = false;
            }
        }

    protected void _OnBossStateEvent(int eventId, IEventData data)
    {
            // Reacts to the boss Upgrade event only when its bool payload is false.
            if ((AvatarState.StateEvents)eventId == AvatarState.StateEvents.Upgrade)
            {
                if (!(data as BoolEventData).value)
                {
                    // The new ratio is hit points over the upgrade threshold: 300 HP with 1000 max
                    // and an upgradeAtPercentage of 0.4 gives 300/400 = 0.75.
                    Upgrade((float)_bossAvatarState.HitPoints / (_bossAvatarState.MaxHitPoints * _bossAvatarState.Params.upgradeAtPercentage) );
                }
            }
            
    }
		
        protected override void _OnHeroLifepoolCountChanged(IEventData eventData)
        {
            base._OnHeroLifepoolCountChanged(eventData);

            int lifePoolUpdated = (eventData as IntEventData).value;
            // _maxLives only grows, so the bar measures against the largest pool seen.
            if (_maxLives < lifePoolUpdated)
            {
                _maxLives = lifePoolUpdated;
            }

            lifePoolCount.text = lifePoolUpdated.ToString();
            vikingsLifebar.UpdateLevel((float)lifePoolUpdated / _maxLives);

            // An empty pool starts the vikings HUD wobble.
            if (lifePoolUpdated == 0)
            {
                vikingWobbleAction.Run();
            }
        }
    }
}
