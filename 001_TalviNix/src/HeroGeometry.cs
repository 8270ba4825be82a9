/*
 * Drives a hero character's Animator and visual effects from integer-coded gameplay events.
 * AnimationEventHandler casts each event's data to the type that event expects, updates the hero's
 * state flags and sets or resets the matching Animator triggers and parameters. Update then
 * smooths the walk velocity toward the last requested value, feeds it to the Animator, raises it
 * outward as CurrentVelocityUpdate and runs the freeze-frame timer. Coroutines handle the timed
 * effects: weapon rim flashing, invincibility blinking, respawn delay and cheering. These
 * coroutines share the _isDead, _isInvincible and _weaponBlinking flags with the event handler,
 * and the handler stops any running instance of a routine before starting a new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;


namespace TalviNix
{

	public class HeroGeometry : AvatarGeometry
	{
		#region CLASSES =====================================================

		/// <summary>
		/// Event payload for ToggleWeaponFlash, giving the rim colour and which weapon slots flash.
		/// </summary>
		public class WeaponFlashEventData : IEventData
		{
			/// <summary>
			/// Single shared instance reused by Create, so no new object is allocated per flash.
			/// </summary>
			private static WeaponFlashEventData s_wFlash;
			/// <summary>
			/// Each call overwrites and returns the same shared object, so a reference kept from an
			/// earlier call sees the newest colour and slot.
			/// </summary>
			public static WeaponFlashEventData Create(Color color, HeroWeapon.WeaponSlot slot = HeroWeapon.WeaponSlot.BothHandSlots)
			{
				if (s_wFlash == null)
					s_wFlash = new WeaponFlashEventData();
				s_wFlash.slot = slot;
				s_wFlash.color = color;
				return s_wFlash;
			}

			public Color color					= Color.red.WithA(0.4f);
			public HeroWeapon.WeaponSlot slot	= HeroWeapon.WeaponSlot.BothHandSlots;
		}
		
		#endregion

		#region ENUMS =======================================================

		/// <summary>
		/// The numeric values are the eventId ints that AnimationEventHandler casts back to this
		/// enum, so changing a number changes which event the handler sees.
		/// </summary>
		public enum AnimationEvent
		{
			VelocityUpdate    = 0,
			Evade             = 1,
			MegaDamage        = 2,
			EndGame           = 3,
			Greet             = 4,
			PrimaryAttack     = 5,
			HeavyAttack       = 6,
			RageLevel1        = 7,
			RageLevel2        = 8,
			RageLevel3        = 9,
			Ability           = 10,
			ComboLevel        = 11,
			Die               = 12,
			Respawn           = 13,
			Invulnerability	  = 14,
			ToggleWeaponFlash = 15,
			MegaDamageLoopEnd = 16,
			MegaDamageExit    = 17,
			Damage            = 18,
			CurrentVelocityUpdate = 19,
			FreezeFrames = 20,
			AttackSpeed = 21,
			OtherAttack = 22,
		}

		/// <summary>
		/// Set only by the ComboLevel event and copied to the Animator's ComboLevel integer.
		/// </summary>
		private int _comboLevel;
		
		#endregion	
	
		#region INSPECTOR INTERFACE =========================================

		[Header("Body References")]
		public Transform		rightWeaponSlot;
		public Transform		leftWeaponSlot;
		
		public Transform		shieldSlot;
		
		[Header("Component References")]
		public TalviNix.Progression.GeometryCustomizationHelper  customizationHelper;
		public TalviNix.Utils.PlayerColorMaterialHelper		colorHelper;
		
		
		[Header("Fx")]
		public Transform		rightWepHitFxPos;
		public Transform		leftWepHitFxPos;
		public GameObject		respawnFxPrefab;

		/// <summary>
		/// When true, the matching weapon slot is hidden while rage level 1 shows the shield.
		/// </summary>
		public bool	autoEnableLeft		= true;
		public bool	autoEnableRight		= true;

		/// <summary>
		/// Seconds after the respawn trigger before _isDead is cleared, which also ends the wait at
		/// the start of InvincibilityEffect.
		/// </summary>
		public float spawnFxWaitTime	= 0.5f;
		/// <summary>
		/// Length in seconds of one freeze; a value of 0 or less turns freeze frames off.
		/// </summary>
		public float freezeFramesTime = 0.3f;
		/// <summary>
		/// Animator speed used during a freeze, restored to 1 when the timer runs out.
		/// </summary>
		public float freezeFramesAnimSpeed = 0.1f;

		public float cheerMinDelay		= 0.6f;
		public float cheerMaxDelay		= 1.0f;
		public bool autoCheerAtEndGame =true;

		/// <summary>
		/// The time of the last key sets the length of one flash cycle, and the curve value becomes
		/// the rim intensity.
		/// </summary>
		public AnimationCurve weaponFlashCurve = new AnimationCurve(new Keyframe[] {new Keyframe(0f,1f), new Keyframe(1f,0f)});
		/// <summary>
		/// Filled with the slot renderers on the first blink that finds it empty, then reused by
		/// every later blink and by the reset.
		/// </summary>
		private List<Renderer> _wepRenderers = new List<Renderer>();

		[Header("Experimental")]
		public GameObject		defaultRangedProjectile;		
		
		#endregion

		#region PRIVATE MEMBERS =============================================

		protected bool          _isInvincible;
		protected bool          _isMegaDamaged;
		protected bool          _waitingForRespawn;
		protected bool          _rageAttacking;
		protected bool 			_weaponBlinking;
		protected float	_currentFreezeTime;
		protected bool 		_animatorFrozen;
		protected bool 		_freezeTimeReady;

		protected GameObject _cusProj;
		
		protected float         _mvMaxSpeed;
		
		protected Vector2EventData _currentVelData;

		private Vector3 _transLastPos				= Vector3.zero;
		private Vector3 _deltaMovement;
		private float   _deltaVelocity;

		/// <summary>
		/// Current and previous FixedUpdate positions of each hit-fx transform, giving the hit
		/// direction properties.
		/// </summary>
		private Vector3 _hitFxRightLastPos;
		private Vector3 _hitFxLeftLastPos;
		private Vector3 _hitFxRightLastPosOld;
		private Vector3 _hitFxLeftLastPosOld;

		/// <summary>
		/// Last evade input, pushed to the Horizontal and Vertical parameters in place of the walk
		/// velocity.
		/// </summary>
		protected float _evadeX;
		protected float _evadeY;

		protected ParticleSystem _respawnFx;
		
		#endregion
		
		#region PROPERTIES ==================================================

		public override GameObject CustomProjectile
		{
			get
			{   
				if (_cusProj == null)//if null we create a weapon copy parented to the weapon slot
				{
					// Lazily clones the right weapon slot under the same parent, with shadows off
					// and inactive. Each read then copies the slot's current local scale onto the
					// clone.
					_cusProj = GameObject.Instantiate(rightWeaponSlot.gameObject, rightWeaponSlot.transform.parent);
					foreach (var r in _cusProj.GetComponentsInChildren<Renderer>()) 
					{
						r.shadowCastingMode  = ShadowCastingMode.Off;
					}
					_cusProj.gameObject.SetActive(false);
				}

				_cusProj.transform.localScale = rightWeaponSlot.transform.localScale; //adjust scale to the weapon slot
				
				return _cusProj;
			}
			// Stores an inactive, shadowless clone of the given object under this transform, not
			// the object itself.
			set
			{
				_cusProj			= value;
				_cusProj			= GameObject.Instantiate(_cusProj);
				_cusProj.transform.SetParent(this.transform);
				
				foreach (var r in _cusProj.GetComponentsInChildren<Renderer>())
				{
					r.shadowCastingMode = ShadowCastingMode.Off;
				}
				
				_cusProj.SetActive(false);
			}
		}

		protected HeroAttackStateBehavior _attackBeh;
		
		public HeroAttackStateBehavior AttackStateBehavior
		{
			get
			{
				// Fetched from the Animator on first read, and the phase handler is subscribed
				// only then. So freeze frames stay off until something reads this property.
				if (_attackBeh == null)
				{
					_attackBeh					= animator.GetBehaviour<HeroAttackStateBehavior>();
					_attackBeh.OnAttackPhaseChanged += _OnAttackPhaseChanged;
				}
				return _attackBeh;
			}
			protected set
			{
				_attackBeh = value;
			}
		}

		/// <summary>
		/// Arms one freeze: the next FreezeFrames event uses it, so at most one freeze happens per
		/// attack phase change.
		/// </summary>
		protected virtual void _OnAttackPhaseChanged(int phase)
		{
			_freezeTimeReady = true;
		}

		protected bool _isDead;

		public bool IsMegaDamaged
		{
			get { return _isMegaDamaged; }
		}

		//Respawn Fx

		protected virtual ParticleSystem RespawnFx {
			get {
				// Created on first use under this transform, two units above its origin. It stays
				// null when no prefab is set, so callers must check it.
				if (_respawnFx == null && respawnFxPrefab != null) {
					_respawnFx = GameObject.Instantiate(respawnFxPrefab, this.transform).GetComponent<ParticleSystem>();
					_respawnFx.transform.localPosition = Vector3.zero.WithY(2);

					var particleSystemList 				= _respawnFx.GetComponentsInChildren<ParticleSystem>(true);
					
					foreach (ParticleSystem particleSystem in particleSystemList) {

						var teamColor = Avatar.PlayerCharacter.RoomPlayer.Description.color;
						var partclColorInit = particleSystem.main.startColor.color;
						var psMain = particleSystem.main;

						// Tints every child system with the team colour but keeps each system's
						// own start alpha.
						psMain.startColor = new Color(teamColor.r, teamColor.g, teamColor.b, partclColorInit.a);
					}
				}

				return _respawnFx;					
			}
		}
		
		
		
		public Vector3 LeftHitDirection
		{
			// Displacement of the hit-fx point over the last physics step, sampled in FixedUpdate.
			get { return _hitFxLeftLastPos - _hitFxLeftLastPosOld; }
		}
		public Vector3 RigtHitDirection
		{
			get { return _hitFxRightLastPos - _hitFxRightLastPosOld; }
		}
		
		protected bool _evading;
		protected bool _abilityUnderUse;
		protected bool _attacking;
		protected bool _heavyAttacking;
		protected bool _rageLvl1;
		protected bool _rageLvl2;
		protected bool _rageLvl3;
		
		public virtual bool CanUnholsterWeapons {
			get;
			set;
		}

		public int ComboLevel
		{
			get { return _comboLevel; }
		}

		public virtual bool AbilityUnderUse
		{
			get { return _abilityUnderUse; }
			protected set
			{
				// The bool parameter is pushed on every set, while the start and end triggers fire
				// only on a real change; each trigger resets the opposite one so a stale trigger
				// cannot play.
				animator.SetBool(param_abilitySpecial_underUse, value);
				
				if (_abilityUnderUse == value)
					return;
				
				_abilityUnderUse = value;
				if (_abilityUnderUse)
				{
					animator.SetTrigger(param_abilitySpecial_start);
					animator.ResetTrigger(param_abilitySpecial_end);
				}
				else
				{
					animator.ResetTrigger(param_abilitySpecial_start);
					animator.SetTrigger(param_abilitySpecial_end);
				}
			}
		}
		
		public virtual bool Attacking
		{
			get { return _attacking || _heavyAttacking; }
			set
			{
				// One value drives both the primary and the heavy attack flags, so the getter is
				// true after either attack starts.
				animator.SetBool(param_attacking, value);
				_attacking = value;
				_heavyAttacking = value;
			}
		}
		
		// References
		
		protected Coroutine		_invincibilityRoutine;
		protected Coroutine		_respawnRoutine;
		protected Coroutine 	_weaponBlinkRoutine;
		
		#endregion
		
		#region PROTECTED MEMBERS ===========================================
		
		protected const string param_horizontal				= "Horizontal";
		protected const string param_vertical				= "Vertical";
		protected const string param_evade_0				= "Evade_0";
		protected const string param_evade_1				= "Evade_1";
		protected const string param_evade_end				= "Evade_end";

		protected const string param_rageLevel1_start		= "RageLevel1_start";
		protected const string param_rageLevel2_start		= "RageLevel2_start";
		protected const string param_rageLevel1_end			= "RageLevel1_end";
		protected const string param_rageLevel2_end			= "RageLevel2_end";
		protected const string param_take_damage			= "TakeDamage";
		protected const string param_die					= "Die";
		protected const string param_respawn				= "Respawn";
		protected const string param_megaDamage				= "MegaDamage";
		protected const string param_megaDamageLoopEnd		= "MegaDamageLoopEnd";
		protected const string param_megaDamageExit			= "MegaDamageExit";
		protected const string param_greet					= "Greet";
		protected const string param_primaryAttack			= "PrimaryAttack";
		protected const string param_primaryAttackHeavy		= "HeavyAttack";
		protected const string param_attacking				= "Attacking";
		protected const string param_combo_level			= "ComboLevel";
		protected const string param_attackSpeed			= "AttackSpeed";

		protected const string param_walkSpeed 				= "WalkSpeed";		
		
		protected const string param_abilitySpecial_underUse	= "AbilityActive";
		protected const string param_abilitySpecial_start		= "AbilityStart";
		protected const string param_abilitySpecial_end			= "AbilityEnd";
		
		protected const string param_follower				= "IsController";
		
		private void Update()
		{
			// Smoothing is skipped while evading, during rage level 2, or when walk animation
			// updates are off; then the velocity snaps to the target.
			if (updateWalkAnimation && !_evading && !_rageLvl2)
			{
				if (_currentWalkVelocity != _desiredWalkVelocity)
				{
					// Step per frame grows with the target speed. For example, with a transition
					// time of 0.2, a target magnitude of 3 and deltaTime 0.02, the step is 5 ×
					// max(1, 3.6) × 0.02 = 0.36.
					float rescaledTransition = (1f / walkTransitionTime) * Mathf.Max(1f, _desiredWalkVelocity.magnitude * 1.2f) * Time.deltaTime;

					// Each axis moves toward its target by the step and is clamped so it never
					// passes the target.
					if (_currentWalkVelocity.x < _desiredWalkVelocity.x)
					{
						_currentWalkVelocity.x += rescaledTransition;
						if (_currentWalkVelocity.x > _desiredWalkVelocity.x)
						{
							_currentWalkVelocity.x = _desiredWalkVelocity.x;
						}
					}
					else if (_currentWalkVelocity.x > _desiredWalkVelocity.x)
					{
						_currentWalkVelocity.x -= rescaledTransition;
						if (_currentWalkVelocity.x < _desiredWalkVelocity.x)
						{
							_currentWalkVelocity.x = _desiredWalkVelocity.x;
						}
					}

					if (_currentWalkVelocity.y < _desiredWalkVelocity.y)
					{
						_currentWalkVelocity.y += rescaledTransition;
						if (_currentWalkVelocity.y > _desiredWalkVelocity.y)
						{
							_currentWalkVelocity.y = _desiredWalkVelocity.y;
						}
					}
					else if (_currentWalkVelocity.y > _desiredWalkVelocity.y)
					{
						_currentWalkVelocity.y -= rescaledTransition;
						if (_currentWalkVelocity.y < _desiredWalkVelocity.y)
						{
							_currentWalkVelocity.y = _desiredWalkVelocity.y;
						}
					}

				}
			}
			else
			{
				_currentWalkVelocity = _desiredWalkVelocity;
			}
			
			_currentVelData.value = _currentWalkVelocity;
			
			if (animator && updateWalkAnimation && !_evading)
			{
				animator.SetFloat(param_horizontal, _currentWalkVelocity.x);
				animator.SetFloat(param_vertical, _currentWalkVelocity.y);

				// Playback speed never drops below 1; a target magnitude of 2.5 gives 2.0, and 1
				// gives 1.
				animator.SetFloat(param_walkSpeed, Mathf.Max(1, _desiredWalkVelocity.magnitude * 0.8f));
				OnGeometryEvent?.Invoke((int) AnimationEvent.CurrentVelocityUpdate, _currentVelData);
			}

			// Speed is changed only on entering or leaving a freeze, so other code can set
			// animator.speed while no freeze is active.
			if (_currentFreezeTime > 0)
			{
				_currentFreezeTime -= Time.deltaTime;
				if (!_animatorFrozen)
				{
					_animatorFrozen = true;
					animator.speed = freezeFramesAnimSpeed;
				}
			}
			else
			{
				if (_animatorFrozen)
				{
					_animatorFrozen = false;
					animator.speed = 1;
				}
			}
		}

		private void FixedUpdate()
		{
			if (leftWepHitFxPos)
			{
				// Shift the previous sample before taking the new one so the direction properties
				// cover exactly one physics step.
				_hitFxLeftLastPosOld = _hitFxLeftLastPos;
				_hitFxLeftLastPos = leftWepHitFxPos.position;
			}

			if (rightWepHitFxPos)
			{
				_hitFxRightLastPosOld = _hitFxRightLastPos;
				_hitFxRightLastPos = rightWepHitFxPos.position;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			
			if (shieldSlot)
				shieldSlot.gameObject.SetActive(false);

			// Must exist before the first Update, which writes into it every frame.
			_currentVelData = new Vector2EventData(Vector2.zero);
			CanUnholsterWeapons = true;

			if (defaultRangedProjectile != null) {
				// Goes through the CustomProjectile setter, so a clone of the default projectile
				// is stored.
				CustomProjectile = defaultRangedProjectile;
			}
		}
		
		public override void Setup(AvatarConfiguration config)
		{
			base.Setup(config);
			
			if (colorHelper) {
				colorHelper.ColorSetup(Avatar.PlayerCharacter.RoomPlayer.Description.color);
			}
			
			animator.SetBool(param_follower, Avatar.IsLocalPlayer);
			
			customizationHelper.RefreshLook(Avatar.PlayerCharacter.Customization);

			foreach (var r in GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				// Every skinned mesh gets an outline component tinted with the player's team
				// colour.
				r.gameObject.AddComponent<OutlineOccludeeRenderer>().myColor = Avatar.PlayerCharacter.RoomPlayer.Description.color;
			}
		}

		public override void AnimationEventHandler(int eventId, IEventData data)
		{
			// The base handler runs first for every event. Payloads are cast directly, so an event
			// with the wrong data type throws an InvalidCastException.
			base.AnimationEventHandler(eventId,data);

			switch ((AnimationEvent)eventId)
			{
				case AnimationEvent.VelocityUpdate:
				{
					// While dead, velocity events only clear pending mega-damage triggers and do
					// not change the walk target.
					if (_isDead){ //in case we launch a VelocityUpdate event when already dead (because of Animator not yet updated)
						animator.ResetTrigger(param_megaDamage);
						animator.ResetTrigger(param_megaDamageLoopEnd);
						animator.ResetTrigger(param_megaDamageExit);
						return;
					}
					_desiredWalkVelocity = ((Vector2EventData) data).value;
					break;
				}
				case AnimationEvent.Evade:
				{
					if (_isDead){
						animator.ResetTrigger(param_evade_0);
						animator.ResetTrigger(param_evade_1);
						animator.ResetTrigger(param_evade_end);
						return;
					}
					_evadeX = ((Vector2EventData) data).value.x;
					_evadeY = ((Vector2EventData) data).value.y;
					
					animator.SetFloat(param_horizontal, _evadeX);
					animator.SetFloat(param_vertical, _evadeY	);
					_desiredWalkVelocity.x = 0;
					_desiredWalkVelocity.y = 0;

					// A non-zero vector starts an evade only if none is running; a zero vector
					// ends a running one. Repeated inputs leave the triggers alone.
					if (_evadeX != 0 || _evadeY != 0)
					{
						if (!_evading)
						{
							_evading = true;
							animator.ResetTrigger(param_evade_end);
							// Picks one of the two evade animations with roughly even odds.
							if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
							{
								animator.SetTrigger(param_evade_0);
							}
							else
							{
								animator.SetTrigger(param_evade_1);
							}

						}
					}
					else
					{
						if (_evading)
						{
							_evading = false;
							animator.ResetTrigger(param_evade_0);
							animator.ResetTrigger(param_evade_1);
							animator.SetTrigger(param_evade_end);
						}						
					}
					break;
				}
				case AnimationEvent.Damage:
				{
					animator.SetTrigger(param_take_damage);
					break;
				}
				case AnimationEvent.OtherAttack:
				{
					Attacking = ((BoolEventData) data).value;
					break;
				}
				case AnimationEvent.HeavyAttack:
				{
					Attacking = ((BoolEventData) data).value;
					// The trigger fires only when the event starts an attack; a false value just
					// clears the attacking flags.
					if (_attacking)
					{
						animator.SetTrigger(param_primaryAttackHeavy);
					}
					break;
				}
				case AnimationEvent.PrimaryAttack:
				{
					Attacking = ((BoolEventData) data).value;
					if (_attacking)
					{
						animator.SetTrigger(param_primaryAttack);
					}
					break;
				}
				case AnimationEvent.RageLevel1:
				{
					_rageLvl1 = ((BoolEventData) data).value;
					// Swapping shield and weapons happens only when a shield slot exists, but the
					// rage triggers are set either way.
					if (shieldSlot)
					{
						shieldSlot.gameObject.SetActive(_rageLvl1);
						if (rightWeaponSlot && autoEnableRight)
							rightWeaponSlot.gameObject.SetActive(!_rageLvl1);
						if (leftWeaponSlot && autoEnableLeft)
							leftWeaponSlot.gameObject.SetActive(!_rageLvl1);
					}

					if (_rageLvl1)
					{
						animator.ResetTrigger(param_rageLevel1_end);
						animator.SetTrigger(param_rageLevel1_start);
					}
					else
					{
						animator.ResetTrigger(param_rageLevel1_start);
						animator.SetTrigger(param_rageLevel1_end);
					}
					break;
				}
				case AnimationEvent.RageLevel2:
				{
					_rageLvl2 = ((BoolEventData) data).value;
					if (_rageLvl2)
					{
						animator.ResetTrigger(param_rageLevel2_end);
						animator.SetTrigger(param_rageLevel2_start);
					}
					else
					{
						animator.ResetTrigger(param_rageLevel2_start);
						animator.SetTrigger(param_rageLevel2_end);
					}
					break;
				}
				case AnimationEvent.RageLevel3:
				{
					_rageLvl3 = ((BoolEventData) data).value;
					break;
				}
				case AnimationEvent.Die:
				{
					if (!_isDead)
					{
						_isDead = true;
						// A still-set respawn parameter is cleared so the death trigger is not
						// followed at once by a respawn.
						if (animator.GetBool(param_respawn)) {
							animator.ResetTrigger(param_respawn);
							Debug.LogError("anim param die when respawn is active"); //this should not happen
						}

						animator.SetTrigger(param_die);
					}
					break;
				}
				case AnimationEvent.Respawn:
				{
					if (_isDead)
					{
						// Any pending respawn delay is restarted. A false value only cancels it,
						// so the hero stays dead.
						if (_respawnRoutine != null)
							StopCoroutine(_respawnRoutine);
						if (((BoolEventData) data).value)
						{
							animator.SetTrigger(param_respawn);
							_respawnRoutine = StartCoroutine(WaitForSpawnFxRoutine());
						}
					}
					break;
				}
				case AnimationEvent.Invulnerability:
				{
					_isInvincible = ((BoolEventData) data).value;
					if (_invincibilityRoutine != null)
						StopCoroutine(_invincibilityRoutine);
					if (_isInvincible)
						_invincibilityRoutine = StartCoroutine(InvincibilityEffect());
					else
					{
						// The stopped blink routine would not reach its own cleanup, so body
						// renderers are re-enabled here.
						for (int i = 0; i < _bodyRenderers.Count; i++) {
							_bodyRenderers[i].enabled = true;
						}
					}

					break;
				}
				case AnimationEvent.MegaDamage:
				{
					// Ignored while dead. The flag set here is cleared only by a MegaDamageExit
					// event carrying true.
					if (!_isDead) 
					{
						if (((BoolEventData) data).value)
						{
							_isMegaDamaged = true;
							animator.SetTrigger(param_megaDamage);
						}
						else
						{
							animator.ResetTrigger(param_megaDamage);
						}
					}
					break;
				}
				case AnimationEvent.MegaDamageLoopEnd:
				{
					if (((BoolEventData) data).value)
						animator.SetTrigger(param_megaDamageLoopEnd);
					else
						animator.ResetTrigger(param_megaDamageLoopEnd);
					break;
				}
				case AnimationEvent.MegaDamageExit:
				{
					if (((BoolEventData) data).value)
					{
						_isMegaDamaged = false;
						animator.SetTrigger(param_megaDamageExit);
					}
					else
						animator.ResetTrigger(param_megaDamageExit);
					break;
				}
				case AnimationEvent.EndGame:
				{
					_desiredWalkVelocity = Vector2.zero;
					if (autoCheerAtEndGame)
						StartCoroutine(CheerRoutine(data));
					break;
				}
				case AnimationEvent.Greet:
				{
					StartCoroutine(CheerRoutine(data));
					break;
				}
				case AnimationEvent.Ability:
				{
					AbilityUnderUse = ((BoolEventData) data).value;
					break;
				}
				case AnimationEvent.FreezeFrames:
				{
					// Needs both a positive duration and an armed attack phase; consuming it
					// disarms it until the next phase change.
					if (freezeFramesTime > 0 && _freezeTimeReady)
					{
						_currentFreezeTime = freezeFramesTime;
						_freezeTimeReady = false;
					}
					break;
				}
				case AnimationEvent.ComboLevel:
				{
					_comboLevel = ((IntEventData) data).value;
					animator.SetInteger(param_combo_level, _comboLevel);
					break;
				}
				case AnimationEvent.ToggleWeaponFlash:
				{
					// Null data stops the flash and resets the renderers; any other data restarts
					// the flash with the new settings.
					if (data == null)
					{
						if (_weaponBlinkRoutine != null)
							StopCoroutine(_weaponBlinkRoutine);
						_ResetAllWeaponBlink();
					}
					else
					{
						if (_weaponBlinkRoutine != null)
							StopCoroutine(_weaponBlinkRoutine);
						// A payload of another type becomes null through the as cast, and the
						// coroutine then exits at once.
						_weaponBlinkRoutine = StartCoroutine( _WeaponGeoBlink((data as WeaponFlashEventData)) );
					}
					break;
				}
				case AnimationEvent.AttackSpeed:
				{
					animator.SetFloat(param_attackSpeed, ((FloatEventData) data).value);
					break;
				}
			}
		}

		protected IEnumerator _WeaponGeoBlink(WeaponFlashEventData data)
		{
			if (data == null)
				yield break;
			
			_weaponBlinking = true;
			Color color = data.color;
			var slot = data.slot;

			// Which slots are gathered depends on the slot of the first flash that finds the list
			// empty.
			if (_wepRenderers == null || _wepRenderers.Count == 0) {
				switch (slot) {
					case HeroWeapon.WeaponSlot.RightHandSlot:
						_wepRenderers.AddRange(rightWeaponSlot.GetComponentsInChildren<Renderer>());
						break;
					case HeroWeapon.WeaponSlot.LeftHandSlot:
						_wepRenderers.AddRange(leftWeaponSlot.GetComponentsInChildren<Renderer>());
						break;
					case HeroWeapon.WeaponSlot.BothHandSlots: 
						_wepRenderers.AddRange(leftWeaponSlot.GetComponentsInChildren<Renderer>());
						_wepRenderers.AddRange(rightWeaponSlot.GetComponentsInChildren<Renderer>());
						break;
				}
			}

			// One cycle lasts as long as the curve's last key.
			float blinkTime = weaponFlashCurve.keys[weaponFlashCurve.keys.Length-1].time;
			float currentTime = 0;
			float rimIntensity = 0;

			MaterialPropertyBlock _weaponFlashEffectBlock = new MaterialPropertyBlock();

			// Flashes until the hero dies or the routine is stopped, and resets the renderers only
			// when it ends through death.
			while(!_isDead)
			{
				yield return null;

				// Time wraps around the cycle. For example, with a 1 s curve, 0.98 + 0.04 gives
				// 0.02, and the default curve then evaluates to 0.98.
				currentTime = (currentTime + Time.deltaTime) % blinkTime;

				rimIntensity = weaponFlashCurve.Evaluate(currentTime);
				
				// Change rimlight color in all materials of each of these renderers
				foreach (var r in _wepRenderers)
				{
					for (int i = 0; i < r.materials.Length; i++)
					{
						// Existing per-material overrides are read first so settings other than
						// the rim values are kept.
						if (r.HasPropertyBlock())
							r.GetPropertyBlock(_weaponFlashEffectBlock, i);
						
						_weaponFlashEffectBlock.SetColor("_RimColor", color);
						_weaponFlashEffectBlock.SetFloat("_RimIntensity", rimIntensity);
						r.SetPropertyBlock(_weaponFlashEffectBlock, i);
					}
				}
			}
			_ResetAllWeaponBlink();
		}

		private void _ResetAllWeaponBlink()
		{
			// Does nothing unless a blink has started since the last reset, so repeated reset
			// calls are harmless.
			if (!_weaponBlinking)
				return;
			
			_weaponBlinking = false;
			MaterialPropertyBlock _flashMaterialBlock = new MaterialPropertyBlock();
	
			foreach (var r in _wepRenderers)
			{
				for (int i = 0; i < r.materials.Length; i++)
				{
					if (r.HasPropertyBlock())
					{
						r.GetPropertyBlock(_flashMaterialBlock, i);
						// Clearing the block removes all per-material overrides on this renderer,
						// not only the rim values.
						_flashMaterialBlock.Clear();
					}
					else
					{
						_flashMaterialBlock.SetColor("_RimIntensity",  Color.clear);
						_flashMaterialBlock.SetFloat("_RimColor", 0f);
					}
					
					r.SetPropertyBlock(_flashMaterialBlock, i);
				}
			}
		}

		protected IEnumerator CheerRoutine(IEventData data)
		{
			BoolEventData boolEventData = data as BoolEventData;
			// Random delay between the two limits; with 0.6 and 1.0 and a random value of 0.5, the
			// wait is 0.8 s.
			yield return new WaitForSeconds(Mathf.Lerp(cheerMinDelay, cheerMaxDelay,UnityEngine.Random.value));
			if (boolEventData != null && boolEventData.value )
			{
				// A true payload makes the greet conditional: it plays only when GetWinningTeam
				// returns 0 or the local avatar's team id. Null, non-bool or false payloads greet
				// unconditionally.
				if (GameManagers.Match.Mode.GetWinningTeam() == 0 || GameManagers.Match.Mode.GetWinningTeam() == Avatar.AvatarState.player.character.RoomPlayer.TeamId)
				{
					animator.SetTrigger(param_greet);
				}
			}
			else
			{
				animator.SetTrigger(param_greet);
			}
		}
		
		protected IEnumerator WaitForSpawnFxRoutine()
		{

			// The effect plays only when a prefab is configured, but the delay and the clearing of
			// _isDead happen either way.
			if (RespawnFx) {
				RespawnFx.Play(true);
			}

			yield return new WaitForSeconds(spawnFxWaitTime);

			_isDead = false;
		}

		protected override IEnumerator InvincibilityEffect () 
		{
			float flashEvery = 0.1f;
			bool  visible	 = false;
			
			// The body is hidden straight away and stays hidden until the respawn routine clears
			// _isDead.
			for (int i = 0; i < _bodyRenderers.Count; i++) {
				_bodyRenderers[i].enabled = false;
			}
	
			yield return new WaitUntil(() => !_isDead);

			while (_isInvincible) 
			{	
				for (int i = 0; i < _bodyRenderers.Count; i++) {
					_bodyRenderers[i].enabled = visible;
				}
				yield return new WaitForSeconds(flashEvery);
				// Toggles visibility every 0.1 s while invincible; the toggle pauses while
				// _waitingForRespawn is set.
				if (!_waitingForRespawn)
					visible = !visible;
			}
			
			// Ending normally always leaves the body fully visible.
			for (int i = 0; i < _bodyRenderers.Count; i++) {
				_bodyRenderers[i].enabled = true;
			}
		}
		#endregion
	}
}
