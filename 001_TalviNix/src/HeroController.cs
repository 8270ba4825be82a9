/*
 * Turns per-frame input written to its properties into hero movement, facing and avatar events for
 * a Unity rigidbody. Input setters and Update turn stick and button state into events sent through
 * OnControllerEvent. FixedUpdate applies velocity, grounding, an optional extra force and rotation
 * to the rigidbody, in that order. Disabling counters, the alive flag and the component's enabled
 * state gate both the physics steps and the events. When a match manager exists, the component
 * starts disabled with position frozen, and match state switches it on. A static registry maps
 * characters to controllers, and GetCurrentTarget picks the aim-assist target nearest the hero's
 * facing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class HeroController : MonoBehaviour
	{
		/// <summary>
		/// Each controller sets this in Awake, so it points at whichever controller woke last.
		/// </summary>
		public static HeroController instance;

		/// <summary>
		/// Registry of live controllers: added in Awake, removed in OnDestroy, searched by Get. It
		/// stays null until the first Awake.
		/// </summary>
		private static List<HeroController> _controllers;

		[Header("Input")]
		public bool lookAtBoss = true;

		public float lookHeadingSpeed = 10f;

		public Vector2 lookAtBossDistanceLimits = new Vector2(5f, 40f);

		public Vector2 lookAtBossViewportWidthLimits = new Vector2(0.2f, 1f);

		public Vector2 lookAtBossTurnSpeedLimits = new Vector2(0.01f, 0.04f);

		[ReadOnly]
		public float lookAtBossTurnSpeed = 0.01f;

		[ReadOnly]
		public float lookAtBossDistance;

		[ReadOnly]
		public float lookAtBossViewportWidth;

		public float relativeTurnThreshold = 0.5f;

		public float relativeHeadingTurnSpeed = 10f;

		public bool autoAttackOnLargeHeading = true;

		[Header("Physics")]
		public bool groundRaycheck = true;

		/// <summary>
		/// -1 sets every bit, so by default the ground checks hit all layers.
		/// </summary>
		public LayerMask groundMask = -1;

		/// <summary>
		/// Height above ground, in world units, that is tolerated before _Ground adds its downward
		/// push.
		/// </summary>
		public float groundSkin = 0.1f;

		public float maxControllerDist = 0.1f;

		public bool snapControllerGizmo = true;

		public float maxDepenetrationVelocity = 10f;

		[Header("Other")]
		public int defaultAvatarType = 1;

		public bool continuousFire;

		[Header("Aim Assist")]
		public float maxAssistAngle = 10f;

		public bool useAimAssist = true;

		[EnumFlags]
		public TargetAffiliation ballisticTargetAffiliation;

		protected float _accelerationTime = 1f;

		protected float _deccelerationTime = 1f;

		protected Vector2 _normalizedVelocity = Vector2.zero;

		protected float _maxSpeed = 10f;

		protected float _reverseMaxSpeed = 4f;

		/// <summary>
		/// Multiplies the yaw rate in _Rotate; RefreshConfigValues overwrites it with the
		/// parameters' turnSpeed.
		/// </summary>
		protected float _turnDeltaDegrees = 120f;

		protected float _strafeSpeed = 10f;

		protected TargetManager.AttackTargetsCollection _targetsCollection;

		protected IPlayerCharacter _character;

		protected AttackTarget _ballisticTarget;

		protected AvatarState _avatarState;

		protected bool _alive = true;

		protected Vector3 _headingDelta = Vector3.zero;

		protected HeroParameters _parameters;

		/// <summary>
		/// Receives every event that passes the gates in _SendControllerEvent, with the AvatarEvent
		/// cast to int.
		/// </summary>
		public Action<int, IEventData> OnControllerEvent;

		protected Ray _groundCheckRay;

		protected RaycastHit _groundCheckHit;

		protected bool turnTowardsBoss;

		protected float lookAtBossTurnValue;

		protected Transform _transform;
		protected Transform _gameCameraTransform;
		protected Collider[] _colliders;
		protected Transform _controller;
		protected Rigidbody _rigidbody;
		protected float _turnSpeed;
		protected Vector3 _direction;
		/// <summary>
		/// Disabling counters: a value above zero blocks its feature, and the setters clamp at zero
		/// so extra decrements never go negative.
		/// </summary>
		protected int _comboPhase;
		protected int _evadeDisableFlags;
		protected int _movementDisablingFlags;
		protected int _rotationDisablingFlags;
		protected int _eventDisablingFlags;

		/// <summary>
		/// The evade and attack setters clear this before sending; nothing here sets it true.
		/// </summary>
		[HideInInspector]
		public bool lastEventSuccess;

		protected float _fwdSpeed;

		protected float _strafe;

		protected Vector2 _evade;
		public bool waitForEvadeReset;

		protected Vector2 _heading;

		private bool _relativeHeadingActive;

		protected Vector3 _relativeHeadingDirection;

		protected Vector2 _relativeHeadingDelta;

		protected Vector3 _force;

		protected bool _primaryAttack;

		protected bool _secondaryAttack;

		protected bool _abilityActivation;

		protected bool _specialAttack;

		/// <summary>
		/// Payloads are single reused instances changed before each send, so a listener sees the
		/// intended value only during its call.
		/// </summary>
		private Vector2EventData _evadeEventData = new Vector2EventData(Vector2.zero);

		private BoolEventData _attackEventData = new BoolEventData(false);

		protected Vector2EventData _velocityEventData = new Vector2EventData(Vector2.zero);

		private float _wobbleAmount;

		private Coroutine _wobbleRoutine;

		/// <summary>
		/// _rndVal is the wobble's current random target; _refRndVel is SmoothDamp's velocity state
		/// and must persist between frames.
		/// </summary>
		private Vector2 _rndVal;
		private Vector2 _refRndVel;

		public IPlayerCharacter PlayerCharacter => this._character;

		public AvatarState AvatarState
		{
			get
			{
				return this._avatarState;
			}
			set
			{
				this._avatarState = value;
			}
		}

		/// <summary>
		/// Returns null when no controller has woken yet or when none holds this exact character
		/// reference.
		/// </summary>
		public static HeroController Get(IPlayerCharacter character)
		{
			if (_controllers == null)
			{
				return null;
			}
			return _controllers.Find((HeroController c) => c._character == character);
		}

		public Transform Transform => this._transform;

		/// <summary>
		/// Cached on first read, so colliders added to children later are not toggled by Alive.
		/// </summary>
		protected Collider[] Colliders
		{
			get
			{
				if (this._colliders == null)
				{
					this._colliders = base.GetComponentsInChildren<Collider>();
				}
				return this._colliders;
			}
		}

		/// <summary>
		/// Lazily creates a separate helper object at the hero's position. _Ground parents it under
		/// the ground collider, and FixedUpdate copies the body position into it every step.
		/// </summary>
		protected Transform Controller
		{
			get
			{
				if (this._controller == null)
				{
					this._controller = new GameObject(base.gameObject.name + "(Controller)").transform;
					this._controller.position = base.transform.position;
				}
				return this._controller;
			}
		}

		/// <summary>
		/// Fetched once. On that first fetch it lifts the angular speed cap, so _Rotate's large yaw
		/// rates are not clamped, and clears any existing motion.
		/// </summary>
		public Rigidbody MyRigidbody
		{
			get
			{
				if (this._rigidbody == null)
				{
					this._rigidbody = base.GetComponent<Rigidbody>();
					this._rigidbody.maxAngularVelocity = float.MaxValue;
					this._rigidbody.velocity = Vector3.zero;
					this._rigidbody.angularVelocity = Vector3.zero;
				}
				return this._rigidbody;
			}
		}

		public float MoveSpeed
		{
			get
			{
				return this._maxSpeed;
			}
			set
			{
				this._maxSpeed = value;
			}
		}

		public float ReverseSpeed
		{
			get
			{
				return this._reverseMaxSpeed;
			}
			set
			{
				this._reverseMaxSpeed = value;
			}
		}

		public float StrafeSpeed
		{
			get
			{
				return this._strafeSpeed;
			}
			set
			{
				this._strafeSpeed = value;
			}
		}

		/// <summary>
		/// Normalized on write. A zero vector is replaced by the avatar state's forward, which
		/// needs AvatarState set.
		/// </summary>
		public Vector3 Direction
		{
			get
			{
				return this._direction;
			}
			set
			{
				this._direction = value;
				if (this._direction != Vector3.zero)
				{
					this._direction.Normalize();
				}
				else
				{
					this._direction = this._avatarState.transform.forward;
				}
			}
		}

		public Vector2 WobbleVector { get; private set; }

		public int ComboPhase
		{
			get
			{
				return this._comboPhase;
			}
			set
			{
				this._comboPhase = value;
			}
		}

		/// <summary>
		/// Writing the same value does nothing. Reviving clears the movement, rotation and event
		/// counters, and either change toggles all cached colliders and stops the body.
		/// </summary>
		public bool Alive
		{
			get
			{
				return this._alive;
			}
			set
			{
				if (this._alive == value)
				{
					return;
				}
				if (value)
				{
					this.MovementDisablingFlags = 0;
					this.RotationDisablingFlags = 0;
					this.AvatarEventsDisablingFlags = 0;
				}
				for (int i = 0; i < this.Colliders.Length; i++)
				{
					this.Colliders[i].enabled = value;
				}
				this.MyRigidbody.velocity = Vector3.zero;
				this.MyRigidbody.angularVelocity = Vector3.zero;
				this._alive = value;
			}
		}

		public int EvadeDisablingFlags
		{
			get
			{
				return this._evadeDisableFlags;
			}
			set
			{
				this._evadeDisableFlags = Mathf.Max(0, value);
			}
		}

		/// <summary>
		/// The velocity reset reads the count held before this write. Raising it from 0 to 1 keeps
		/// the current velocity, while any write made while it is already above zero stops the
		/// body.
		/// </summary>
		public int MovementDisablingFlags
		{
			get
			{
				return this._movementDisablingFlags;
			}
			set
			{
				if (this._movementDisablingFlags > 0)
				{
					this.MyRigidbody.velocity = Vector3.zero;
				}
				this._movementDisablingFlags = Mathf.Max(0, value);
			}
		}

		/// <summary>
		/// Same ordering as movement, but it stops angular velocity instead.
		/// </summary>
		public int RotationDisablingFlags
		{
			get
			{
				return this._rotationDisablingFlags;
			}
			set
			{
				if (this._rotationDisablingFlags > 0)
				{
					this.MyRigidbody.angularVelocity = Vector3.zero;
				}
				this._rotationDisablingFlags = Mathf.Max(0, value);
			}
		}

		public bool KeepGrounded
		{
			get
			{
				return this.groundRaycheck;
			}
			set
			{
				this.groundRaycheck = value;
			}
		}

		public int AvatarEventsDisablingFlags
		{
			get
			{
				return this._eventDisablingFlags;
			}
			set
			{
				this._eventDisablingFlags = Mathf.Max(0, value);
			}
		}

		public float ForwardSpeed
		{
			get
			{
				return this._fwdSpeed;
			}
			set
			{
				this._fwdSpeed = value;
			}
		}

		public float Strafe
		{
			get
			{
				return this._strafe;
			}
			set
			{
				this._strafe = value;
			}
		}

		public Vector2 MoveDirection
		{
			get
			{
				return this._normalizedVelocity;
			}
		}

		/// <summary>
		/// A nonzero value sends Evade on each write unless evade is disabled or waitForEvadeReset
		/// is set. Only writing zero clears waitForEvadeReset, so a held stick stays blocked until
		/// released.
		/// </summary>
		public Vector2 Evade
		{
			get
			{
				return this._evade;
			}
			set
			{
				this._evade = value;
				if (this._evade.x != 0f || this._evade.y != 0f)
				{
					if (this._evadeDisableFlags > 0 || this.waitForEvadeReset)
					{
						return;
					}
					this.lastEventSuccess = false;
					this._evadeEventData.value = this._evade;
					this._SendControllerEvent(HeroAvatar.AvatarEvent.Evade, this._evadeEventData);
				}
				else
				{
					this.waitForEvadeReset = false;
				}
			}
		}

		public float Turn
		{
			get
			{
				return this._turnSpeed;
			}
			set
			{
				this._turnSpeed = value;
			}
		}

		public Vector2 Heading
		{
			get
			{
				return this._heading;
			}
			set
			{
				this._heading = value;
			}
		}

		/// <summary>
		/// Enabling captures the current forward with y zeroed; disabling clears the stored
		/// direction.
		/// </summary>
		public bool RelativeHeading
		{
			get
			{
				return this._relativeHeadingActive;
			}
			set
			{
				this._relativeHeadingActive = value;
				if (this._relativeHeadingActive)
				{
					this._relativeHeadingDirection = this._transform.forward.WithY(0f);
				}
				else
				{
					this._relativeHeadingDirection = Vector2.zero;
				}
			}
		}

		public Vector2 RelativeHeadingDelta
		{
			get
			{
				return this._relativeHeadingDelta;
			}
			set
			{
				this._relativeHeadingDelta = value;
			}
		}

		public Vector3 Force
		{
			get
			{
				return this._force;
			}
			set
			{
				this._force = value;
			}
		}

		/// <summary>
		/// Sends only when the value changes, so writing true every frame gives one press event.
		/// lastEventSuccess is cleared on every write.
		/// </summary>
		public bool PrimaryAttack
		{
			get
			{
				return this._primaryAttack;
			}
			set
			{
				this.lastEventSuccess = false;
				if (this._primaryAttack != value)
				{
					this._attackEventData.value = value;
					this._SendControllerEvent(HeroAvatar.AvatarEvent.PrimaryAttack, this._attackEventData);
				}
				this._primaryAttack = value;
			}
		}

		public bool SecondaryAttack
		{
			get
			{
				return this._secondaryAttack;
			}
			set
			{
				this.lastEventSuccess = false;
				if (this._secondaryAttack != value)
				{
					this._attackEventData.value = value;
					this._SendControllerEvent(HeroAvatar.AvatarEvent.SecondaryAttack, this._attackEventData);
				}
				this._secondaryAttack = value;
			}
		}

		public bool AbilityActivation
		{
			get
			{
				return this._abilityActivation;
			}
			set
			{
				this.lastEventSuccess = false;
				if (this._abilityActivation != value)
				{
					this._attackEventData.value = value;
					this._SendControllerEvent(HeroAvatar.AvatarEvent.AbilityActivation, this._attackEventData);
				}
				this._abilityActivation = value;
			}
		}

		public bool SpecialAttack
		{
			get
			{
				return this._specialAttack;
			}
			set
			{
				this.lastEventSuccess = false;
				if (this._specialAttack != value)
				{
					this._attackEventData.value = value;
					this._SendControllerEvent(HeroAvatar.AvatarEvent.SpecialAttack, this._attackEventData);
				}
				this._specialAttack = value;
			}
		}

		public bool AutoAimClosest { get; set; }

		/// <summary>
		/// A positive value starts WobbleRoutine if none is running. Setting zero does not stop the
		/// routine; it winds itself down.
		/// </summary>
		public float WobbleAmount
		{
			get
			{
				return this._wobbleAmount;
			}
			set
			{
				this._wobbleAmount = value;
				if (this._wobbleAmount > 0f && this._wobbleRoutine == null)
				{
					this._wobbleRoutine = base.StartCoroutine(this.WobbleRoutine());
				}
			}
		}

		public float WobbleFrequency { get; set; }

		/// <summary>
		/// Reading MyRigidbody here applies its first-fetch setup before maxDepenetrationVelocity
		/// is copied in.
		/// </summary>
		private void Awake()
		{
			HeroController.instance = this;
			this._transform = base.transform;
			this._character = null;
			if (HeroController._controllers == null)
			{
				HeroController._controllers = new List<HeroController>();
			}
			HeroController._controllers.Add(this);
			if (this.MyRigidbody == null)
			{
				Debug.LogError("Controller is missing its rigidbody!");
			}
			else
			{
				this.MyRigidbody.maxDepenetrationVelocity = this.maxDepenetrationVelocity;
			}
		}

		/// <summary>
		/// With a match manager present, the component is disabled, which halts Update and
		/// FixedUpdate, and position is frozen. If the server is already in PLAY or READY,
		/// _LateInitRoutine releases it after a delay; otherwise _OnGameStateChanged does so on
		/// PLAY. Without a manager the controller runs at once.
		/// </summary>
		private void Start()
		{
			if (GameManagers.Match != null)
			{
				base.enabled = false;
				if (GameManagers.Match.GetStateServer() == MatchManager.State.PLAY || GameManagers.Match.GetStateServer() == MatchManager.State.READY)
				{
					// Unity keeps running coroutines on a disabled behaviour, so this proceeds
					// although enabled was just set false.
					base.StartCoroutine(this._LateInitRoutine());
				}
				else
				{
					GameManagers.Match.OnStateChanged += new MatchStateChangeHandler(this._OnGameStateChanged);
				}
				Rigidbody myRigidbody = this.MyRigidbody;
				myRigidbody.constraints |= RigidbodyConstraints.FreezePosition;
			}
			this._normalizedVelocity = Vector3.zero;
			this._turnSpeed = 0f;
			if (GameCamera.instance != null)
			{
				this._gameCameraTransform = GameCamera.instance.transform;
			}
			// Targeting reads this collection, so GetCurrentTarget needs Start to have run.
			this._targetsCollection = GameManagers.Targeting.GetTargetCollection(this.ballisticTargetAffiliation);
		}

		/// <summary>
		/// State changes are subscribed only after the wait, so a change during those 7 seconds is
		/// not seen here.
		/// </summary>
		private IEnumerator _LateInitRoutine()
		{
			yield return new WaitForSeconds(7f);
			base.enabled = true;
			this.MyRigidbody.constraints &= ~RigidbodyConstraints.FreezePosition;
			GameManagers.Match.OnStateChanged += new MatchStateChangeHandler(this._OnGameStateChanged);
		}

		private void OnDestroy()
		{
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= new MatchStateChangeHandler(this._OnGameStateChanged);
			}
			if (HeroController._controllers != null)
			{
				HeroController._controllers.Remove(this);
			}
		}

		/// <summary>
		/// Casts straight down from one unit above the body, with unlimited range; if nothing is
		/// hit, the position stays.
		/// </summary>
		public void PlaceOnGround()
		{
			this._groundCheckRay = new Ray(this.MyRigidbody.position + Vector3.up, Vector3.down);
			if (Physics.Raycast(this._groundCheckRay, out this._groundCheckHit, float.MaxValue, this.groundMask))
			{
				base.transform.position = this._groundCheckHit.point;
			}
		}

		/// <summary>
		/// Worked: (1,0,0.2) gives xSign 1, so (1+1)/2+0+1 = 2; (-1,0,0.2) gives 0+0+1 = 1. When
		/// |z| is at least |x|, the sign comes from direction.y. Mathf.Sign returns 1 for zero, so
		/// a flat direction gives (0+1)/2+1+1 = 2 under integer division.
		/// </summary>
		private int _GetDirectionQuadrant(Vector3 direction)
		{
			int xSign = 0;
			int ySign = 0;
			if (Mathf.Abs(direction.x) > Mathf.Abs(direction.z))
			{
				xSign = (int)Mathf.Sign(direction.x);
			}
			else
			{
				ySign = (int)Mathf.Sign(direction.y);
			}
			return (xSign + 1) / 2 + ySign + 1;
		}

		/// <summary>
		/// A dead hero skips all input handling and sends no events. Movement input is copied from
		/// Strafe and ForwardSpeed, or zeroed while movement is disabled.
		/// </summary>
		private void Update()
		{
			if (!this._alive)
			{
				return;
			}
			if (this._movementDisablingFlags <= 0)
			{
				this._normalizedVelocity.x = this._strafe;
				this._normalizedVelocity.y = this._fwdSpeed;
			}
			else
			{
				this._normalizedVelocity = Vector2.zero;
			}
			this._UpdateVelocity();
			// Resends the current attack states every frame, unlike the setters, which send only
			// on change.
			if (this.continuousFire)
			{
				this._SendControllerEvent(HeroAvatar.AvatarEvent.SecondaryAttack, (!this._secondaryAttack) ? BoolEventData.c_False : BoolEventData.c_True);
				this._SendControllerEvent(HeroAvatar.AvatarEvent.PrimaryAttack, (!this._primaryAttack) ? BoolEventData.c_False : BoolEventData.c_True);
			}
			this._UpdateHeading();
		}

		/// <summary>
		/// _parameters must be set by RefreshConfigValues first, since its moveSpeed is the
		/// divisor. Normalizing makes any nonzero input unit length: (0.3,0) becomes (1,0), while
		/// zero stays zero.
		/// </summary>
		protected virtual void _UpdateVelocity()
		{
			this._normalizedVelocity += this.WobbleVector;
			this._normalizedVelocity.Normalize();
			// flatForward holds the forward's x and z. Projection length times the dot product is
			// the signed square of the dot. Example: input (0.6,0.8) with forward (0,1) gives y =
			// 0.64; side (-1,0) gives x = -0.36.
			Vector2 flatForward = base.transform.forward.WithY(base.transform.forward.z);
			flatForward.Normalize();
			Vector2 flatSide = Vector2.Perpendicular(flatForward);
			this._velocityEventData.value.y = Vector3.Project(this._normalizedVelocity, flatForward).magnitude * Vector2.Dot(this._normalizedVelocity, flatForward);
			this._velocityEventData.value.x = Vector3.Project(this._normalizedVelocity, flatSide).magnitude * Vector2.Dot(this._normalizedVelocity, flatSide);
			// Ratio of current MoveSpeed to the configured moveSpeed: 1 until MoveSpeed changes,
			// and 0.5 if it is set to 5 against a configured 10.
			this._velocityEventData.value *= this._maxSpeed / this._parameters.moveSpeed;
			this._SendControllerEvent(HeroAvatar.AvatarEvent.VelocityUpdate, this._velocityEventData);
		}

		/// <summary>
		/// _Move assigns the velocity outright, _Ground may push down on it, and Force is added
		/// last, so all three combine for this step.
		/// </summary>
		private void FixedUpdate()
		{
			this._Move();
			this._Ground();
			if (this._alive && this.Force != Vector3.zero)
			{
				Rigidbody myRigidbody = this.MyRigidbody;
				myRigidbody.velocity += this.Force;
			}
			this._Rotate();
			this.Controller.position = this.MyRigidbody.position;
		}

		/// <summary>
		/// Heading under 0.4 counts as released, and Direction keeps its last value. Above it, the
		/// two negations cancel, so Direction is heading.x along flattened camera right plus
		/// heading.y along camera forward; (0,1) faces where the camera looks.
		/// </summary>
		protected virtual void _UpdateHeading()
		{
			if (this.autoAttackOnLargeHeading)
			{
				if (this._heading.magnitude >= 0.4f)
				{
					this.PrimaryAttack = true;
				}
				else
				{
					this.PrimaryAttack = false;
				}
			}
			Vector2 invertedHeading = Vector2.zero;
			if (this._heading.magnitude >= 0.4f)
			{
				invertedHeading = -this._heading;
			}
			if (invertedHeading.magnitude >= 0.4f)
			{
				Vector3 cameraRight = Vector3.right;
				Vector3 cameraForward = Vector3.forward;
				if (GameCamera.instance)
				{
					cameraForward = this._gameCameraTransform.forward.WithY(0f).normalized;
					cameraRight = this._gameCameraTransform.right.WithY(0f).normalized;
				}
				this.Direction = (cameraRight * -invertedHeading.x + cameraForward * -invertedHeading.y).normalized;
			}
		}

		protected virtual void _Move()
		{
			if (this._movementDisablingFlags <= 0 && this._alive)
			{
				Vector3 forwardAxis = this._transform.forward;
				Vector3 rightAxis = this._transform.right;
				if (GameCamera.instance)
				{
					forwardAxis = GameCamera.instance.transform.forward.WithY(0f).normalized;
					rightAxis = GameCamera.instance.transform.right.WithY(0f).normalized;
				}
				// Inside FixedUpdate, Time.deltaTime returns the fixed step; FixedUpdate later
				// overwrites this position with the body's.
				this.Controller.position += (forwardAxis * this._normalizedVelocity.y * ((Mathf.Sign(this._normalizedVelocity.y) <= 0f) ? this._reverseMaxSpeed : this._maxSpeed) + rightAxis * this._normalizedVelocity.x * this._strafeSpeed) * Time.deltaTime;
				// Input is camera-relative: y uses MoveSpeed, or ReverseSpeed when negative, and x
				// uses StrafeSpeed. (0,-1) with ReverseSpeed 4 gives 4 units per second backward.
				this.MyRigidbody.velocity = forwardAxis * this._normalizedVelocity.y * ((Mathf.Sign(this._normalizedVelocity.y) <= 0f) ? this._reverseMaxSpeed : this._maxSpeed) + rightAxis * this._normalizedVelocity.x * this._strafeSpeed;
			}
		}

		/// <summary>
		/// The ray starts one unit above the body, so distance minus one is the height above
		/// ground. Distance 1.3 with groundSkin 0.1 leaves 0.2, which adds a 1 unit/s downward
		/// change; 1.05 adds nothing.
		/// </summary>
		protected virtual void _Ground()
		{
			if (this.groundRaycheck)
			{
				this._groundCheckRay = new Ray(this.MyRigidbody.position + Vector3.up, Vector3.down);
				if (Physics.Raycast(this._groundCheckRay, out this._groundCheckHit, float.MaxValue, this.groundMask))
				{
					this._ReparentController(this._groundCheckHit.collider.transform);
					if (this._groundCheckHit.distance - 1f - this.groundSkin > 0f)
					{
						this.MyRigidbody.AddForce(-Vector3.up, ForceMode.VelocityChange);
					}
				}
				else
				{
					this._ReparentController(null);
				}
			}
			else
			{
				this._ReparentController(null);
			}
		}

		/// <summary>
		/// Yaw rate is the angle to Direction times lookHeadingSpeed, signed by side, then times
		/// _turnDeltaDegrees. At 30 degrees right with 10 and 120 this gives 36000. A zero dot
		/// signs as 1.
		/// </summary>
		protected virtual void _Rotate()
		{
			if (this._rotationDisablingFlags <= 0 && this._alive)
			{
				float rightDot = Vector3.Dot(this._direction, this._transform.right);
				this._turnSpeed = Quaternion.Angle(Quaternion.LookRotation(this._direction), this._transform.rotation) * this.lookHeadingSpeed * Mathf.Sign(rightDot);
				if (this.lookAtBoss)
				{
					if (this.turnTowardsBoss)
					{
						this.MyRigidbody.angularVelocity = new Vector3(0f, this.lookAtBossTurnValue * Time.deltaTime + this._turnSpeed * this._turnDeltaDegrees, 0f);
					}
					else
					{
						this.MyRigidbody.angularVelocity = new Vector3(0f, this._turnSpeed * this._turnDeltaDegrees, 0f);
					}
				}
				else
				{
					this.MyRigidbody.angularVelocity = new Vector3(0f, this._turnSpeed * this._turnDeltaDegrees, 0f);
				}
			}
		}

		public void MoveToPosition(Vector3 pos)
		{
			this.MyRigidbody.MovePosition(pos);
		}

		public void MoveTowards(Vector3 pos)
		{
			// Velocity change that covers the gap in one fixed step: 0.5 units with a 0.02 s step
			// needs 25 units/s, minus the current velocity.
			this.MyRigidbody.AddForce((pos - this.MyRigidbody.position) / Time.fixedDeltaTime - this.MyRigidbody.velocity, ForceMode.VelocityChange);
		}

		public void MoveVelocity(Vector3 velocity)
		{
			this.MyRigidbody.AddForce(velocity, ForceMode.VelocityChange);
		}

		public void MoveAcceleration(Vector3 acceleration)
		{
			this.MyRigidbody.AddForce(acceleration, ForceMode.Acceleration);
		}

		public void SetRotation(Quaternion rotation)
		{
			this.MyRigidbody.MoveRotation(rotation);
		}

		public void LookAtBoss()
		{
			if (BossAvatar.instance != null)
			{
				Quaternion.LookRotation(BossAvatar.instance.transform.position - base.transform.position);
				// Using the hero's own height for the target leaves pitch unchanged, so only yaw
				// turns.
				base.transform.LookAt(BossAvatar.instance.transform.position.WithY(base.transform.position.y));
			}
		}

		/// <summary>
		/// Needs a character. If its Parameters is not a HeroParameters, _parameters becomes null
		/// and the previous speeds stay.
		/// </summary>
		public void RefreshConfigValues()
		{
			this._parameters = (this._character.Parameters as HeroParameters);
			if (this._parameters)
			{
				this._accelerationTime = this._parameters.accelerationTime;
				this._deccelerationTime = this._parameters.deccelerationTime;
				this._maxSpeed = this._parameters.moveSpeed;
				this._reverseMaxSpeed = this._parameters.reverseSpeed;
				this._strafeSpeed = this._parameters.strafeSpeed;
				this._turnDeltaDegrees = this._parameters.turnSpeed;
			}
		}

		/// <summary>
		/// Touches the hierarchy only when the parent changes, so grounding on the same collider
		/// each step is a no-op.
		/// </summary>
		protected void _ReparentController(Transform parent)
		{
			if (this.Controller.parent != parent)
			{
				this.Controller.parent = parent;
				this.Controller.SetGlobalScale(Vector3.one);
			}
		}

		/// <summary>
		/// Drops events while the component is disabled, events are disabled or the hero is dead.
		/// </summary>
		protected void _SendControllerEvent(HeroAvatar.AvatarEvent controllerEvent, IEventData data)
		{
			if (!base.enabled || this._eventDisablingFlags > 0 || !this._alive)
			{
				return;
			}
			if (this.OnControllerEvent != null)
			{
				this.OnControllerEvent((int)controllerEvent, data);
			}
		}

		/// <summary>
		/// PLAY enables and unfreezes, END shuts down, and other states are ignored.
		/// </summary>
		private void _OnGameStateChanged(MatchManager.State state)
		{
			MatchManager.State state2 = state;
			if (state2 != MatchManager.State.PLAY)
			{
				if (state2 == MatchManager.State.END)
				{
					this._Shutdown();
				}
			}
			else
			{
				base.enabled = true;
				this.MyRigidbody.constraints &= ~RigidbodyConstraints.FreezePosition;
			}
		}

		/// <summary>
		/// The release and end events go out before disabling, because _SendControllerEvent drops
		/// everything once enabled is false.
		/// </summary>
		private void _Shutdown()
		{
			this._SendControllerEvent(HeroAvatar.AvatarEvent.PrimaryAttack, BoolEventData.c_False);
			this._SendControllerEvent(HeroAvatar.AvatarEvent.SecondaryAttack, BoolEventData.c_False);
			this._SendControllerEvent(HeroAvatar.AvatarEvent.SpecialAttack, BoolEventData.c_False);
			this._SendControllerEvent(HeroAvatar.AvatarEvent.VelocityUpdate, Vector2EventData.c_Zero);
			this._SendControllerEvent(HeroAvatar.AvatarEvent.EndGame, BoolEventData.c_True);
			base.enabled = false;
		}

		private void SetCharacter(IPlayerCharacter character)
		{
			this._character = character;
		}

		/// <summary>
		/// Runs once per frame until WobbleAmount is zero and the vector has decayed to 0.01, then
		/// clears the handle. While active, a new random target scaled by WobbleAmount is drawn
		/// when the wobble reaches the current target's magnitude, and SmoothDamp heads toward
		/// twice it.
		/// </summary>
		private IEnumerator WobbleRoutine()
		{
			while (this._wobbleAmount > 0f || this.WobbleVector.magnitude > 0.01f)
			{
				if (this.WobbleAmount > 0f)
				{
					if (this.WobbleVector.magnitude >= this._rndVal.magnitude)
					{
						this._rndVal = UnityEngine.Random.insideUnitCircle * (UnityEngine.Random.Range(0f, 1f) * this.WobbleAmount);
					}
					this.WobbleVector = Vector2.SmoothDamp(this.WobbleVector, this._rndVal * 2f, ref this._refRndVel, 1f / this.WobbleFrequency, 999f, Time.deltaTime);
				}
				else
				{
					this.WobbleVector = Vector2.SmoothDamp(this.WobbleVector, Vector2.zero, ref this._refRndVel, 1f / this.WobbleFrequency, 999f, Time.deltaTime);
				}
				yield return new WaitForEndOfFrame();
			}
			this.WobbleVector = Vector2.zero;
			this._wobbleRoutine = null;
			yield break;
		}

		public AttackTarget GetCurrentTarget(out Vector3 assistedForward)
		{
			// Default filter: viable targets whose team differs from this hero's player, which
			// needs AvatarState set.
			return this.GetCurrentTarget(out assistedForward, (AttackTarget t) => t.IsViable() && !(t.GetTeamId() == this._avatarState.player.character.RoomPlayer.TeamId));
		}

		/// <summary>
		/// Keeps the filtered target whose direction is closest to the transform's forward, under
		/// maxAssistAngle: targets at 4 and 8 degrees with 10 pick 4, and 12 is skipped. The target
		/// is returned even with useAimAssist off; assistedForward is then Direction.
		/// </summary>
		public AttackTarget GetCurrentTarget(out Vector3 assistedForward, Predicate<AttackTarget> targetFilter)
		{
			this._GetDirectionQuadrant(this.Direction);
			float bestAngle = float.MaxValue;
			this._ballisticTarget = null;
			int i = 0;
			int count = this._targetsCollection.Count;
			while (i < count)
			{
				if (targetFilter(this._targetsCollection[i]))
				{
					float targetAngle = Quaternion.Angle(Quaternion.LookRotation(this._targetsCollection[i].transform.position - this.Transform.position, Vector3.up), Quaternion.LookRotation(this.Transform.forward, Vector3.up));
					if (targetAngle < bestAngle && targetAngle < this.maxAssistAngle)
					{
						bestAngle = targetAngle;
						this._ballisticTarget = this._targetsCollection[i];
					}
				}
				i++;
			}
			if (this._ballisticTarget != null && this.useAimAssist && bestAngle < this.maxAssistAngle)
			{
				assistedForward = (this._ballisticTarget.transform.position - this.Transform.position).WithY(0f).normalized;
			}
			else
			{
				assistedForward = this.Direction;
			}
			return this._ballisticTarget;
		}

		/// <summary>
		/// Snapshot of one input frame; Reset returns every field to zero or false.
		/// </summary>
		public class InputState
		{
			public Vector2 movement;

			public Vector2 evade;

			public bool primaryAttack;

			public bool secondaryAttack;

			public bool specialAttack;

			public int comboPhase;

			public void Reset()
			{
				this.movement = Vector2.zero;
				this.evade = Vector2.zero;
				this.primaryAttack = false;
				this.secondaryAttack = false;
				this.specialAttack = false;
				this.comboPhase = 0;
			}
		}
	}
}
