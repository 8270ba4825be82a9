/*
 * Drives a boss avatar's rigidbody and reports its input as numbered events. Input adapters set
 * the attack and gadget properties, and each change, plus per-frame movement updates and
 * held-attack repeats, goes out through OnControllerEvent, but only while the component is enabled
 * and SendAvatarEvents is true. FixedUpdate moves the body toward TargetPosition, which in cursor
 * mode Update copies from the spawned cursor, keeps it on the ground by raycast, and yaws it
 * toward the cursor or by Turn. Match state enables it on PLAY and shuts it down on END;
 * RefreshConfigValue loads parameters and spawns the addon and cursor.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
	/// <summary>
	/// Controller for the boss representation of an avatar.
	/// see: BossAvatar
	/// </summary>
	public class BossController : MonoBehaviour
	{
		/// <summary>
		/// Set only through SetCharacter; RefreshConfigValue reads its Parameters and
		/// GameConfiguration, so it must be assigned before that call.
		/// </summary>
		private IPlayerCharacter _character;
		public IPlayerCharacter PlayerCharacter { get { return _character; } }
		private AvatarState _avatarState;
		public AvatarState AvatarState { get { return _avatarState; } set { _avatarState = value; } }

		/// <summary>
		/// When useTarget is true and a cursor exists, Update follows the cursor and FixedUpdate
		/// yaws toward it; otherwise rotation comes from Turn shaped by lookCurve.
		/// </summary>
		[Header("Target")]
		public bool useTarget = false;
		public float turnLerpSpeed = 5f;
		[Header("Input Curves")]
		public AnimationCurve lookCurve;

		/// <summary>
		/// Event payloads are reused objects: each send overwrites value on the same instance, so a
		/// listener holding one sees the latest value, not a copy.
		/// </summary>
		private Vector2EventData _movementUpdateData = new Vector2EventData(Vector2.zero);
		private FloatEventData _turnEventData = new FloatEventData(0f);
		[Space]
		public float followTargetSpeed = 10f;
		/// <summary>
		/// x is the distance at or below which following stops, y the distance at which full
		/// followTargetSpeed is reached; in between the speed scales linearly.
		/// </summary>
		public Vector2 followTargetDistThresholds = new Vector2(1f, 4f);
		[Header("Input")]
		public bool continuousPrimaryAttack = true;
		public bool continuousSecondaryAttack = false;
		[Header("Turn towards target")]
		public float turnDistThreshold = 2f;
		/// <summary>
		/// Angle in degrees between facing and cursor direction: below x the boss does not turn,
		/// from y on it turns at the full rate.
		/// </summary>
		public Vector2 turnAngleThresholds = new Vector2(5f, 15f);
		[Header("Physics")]
		public bool groundRaycheck = true;
		/// <summary>
		/// ~0 sets every bit, so by default the ground rays hit all layers.
		/// </summary>
		public LayerMask groundMask = ~0;
		/// <summary>
		/// Gap tolerated between the body and the ground hit before FixedUpdate pulls the body
		/// down; it also offsets the controller-snap check.
		/// </summary>
		public float groundSkin = 0.1f;
		public float groundCheckDistance = 20f;
		public bool snapControllerGizmo = true;
		public bool freezePositionBeforeStart = true;
		public float speedMultiplier = 1f;
		[Header("Other")]
		public int defaultAvatarType = 1;
		public float maxDepenetrationVelocity = 2f;
		/// <summary>
		/// Set by each Awake, so it holds the most recently created controller; OnDestroy clears it
		/// whichever instance is destroyed.
		/// </summary>
		public static BossController instance;

		private bool _events = true;
		private Vector3EventData _targetEventData = new Vector3EventData(Vector3.zero);
		/// <summary>
		/// One payload shared by all six attack and gadget setters.
		/// </summary>
		private BoolEventData _attackEventValue = new BoolEventData(false);
		private Vector2 _normalizedVelocity = Vector2.zero;
		private float _maxSpeed = 10f;
		private float _reverseMaxSpeed = 4f;
		private float _strafeSpeed = 10f;
		/// <summary>
		/// Distance beyond which FixedUpdate snaps the Controller transform back onto the body.
		/// </summary>
		private float maxControllerDist = 2f;
		// Events sender
		public Action<int, IEventData> OnControllerEvent;
		/// <summary>
		/// Shared by PlaceOnGround and FixedUpdate's ground check and overwritten on each cast.
		/// </summary>
		private Ray _groundCheckRay;
		private RaycastHit _groundCheckHit;

		/// optional I/O
		private BossControllerAddon _addon;
		public BossControllerAddon Addon
		{
			get { return _addon; }
		}
		protected BossCursor _cursor;
		public BossCursor Cursor
		{
			get { return _cursor; }
		}
		/// Target
		protected Vector3 _desiredCursorPos;
		[HideInInspector]
		public bool lastEventSuccess = false;

		private int _movementDisablers = 0;
		/// <summary>
		/// A counter, so several systems can each add and remove a block; following resumes only
		/// when it is zero or below. Becoming positive zeroes velocity once, in the setter.
		/// </summary>
		public int MovementDisablers
		{
			get { return _movementDisablers; }
			set
			{
				if (_movementDisablers != value)
				{
					_movementDisablers = value;
					if (_movementDisablers > 0)
					{
						MyRigidbody.velocity = Vector3.zero;
					}
				}
			}
		}
		//Blockers
		[HideInInspector]
		public bool overrideRotation = false;
		private int _rotationDisablers = 0;
		/// <summary>
		/// Same counter scheme as MovementDisablers; becoming positive also clears angular velocity
		/// and both turn values so no stale turn resumes later.
		/// </summary>
		public int RotationDisablers
		{
			get { return _rotationDisablers; }
			set
			{
				if (_rotationDisablers != value)
				{
					_rotationDisablers = value;
					if (_rotationDisablers > 0)
					{
						MyRigidbody.angularVelocity = Vector3.zero;
						Turn = 0f;
						_turnToTarget = 0f;
					}
				}
			}
		}
		private float _turnSpeed;
		private float _turnToTarget;
		/// <summary>
		/// Signed turn input used by FixedUpdate when no cursor drives rotation; the setter only
		/// updates the shared turn payload and sends nothing.
		/// </summary>
		public float Turn
		{
			get { return _turnSpeed; }
			set
			{
				if (_turnSpeed != value)
				{
					_turnEventData.value = value;
				}
				_turnSpeed = value;
			}
		}
		public bool SendAvatarEvents
		{
			get { return _events; }
			set { _events = value; }
		}
		private Vector3 _targetPosition;
		/// <summary>
		/// Sends TargetPos only on a change, so Update assigning the same cursor position every
		/// frame produces no event.
		/// </summary>
		public Vector3 TargetPosition
		{
			get { return _targetPosition; }
			set {
				if (_targetPosition != value)
				{
					_targetEventData.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.TargetPos, _targetEventData);
				}
				_targetPosition = value;
			}
		}
		private bool _primaryAttack = false;
		/// <summary>
		/// Every assignment clears lastEventSuccess, even an unchanged one; the event goes out only
		/// on a change. The other attack and gadget properties follow the same pattern.
		/// </summary>
		public bool PrimaryAttack
		{
			get { return _primaryAttack; }
			set {
				lastEventSuccess = false;
				if (_primaryAttack != value)
				{
					_attackEventValue.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.PrimaryAttack, _attackEventValue);
				}
				_primaryAttack = value;
			}
		}
		private bool _secondaryAttack = false;
		public bool SecondaryAttack
		{
			get { return _secondaryAttack; }
			set
			{
				lastEventSuccess = false;
				if (value != _secondaryAttack)
				{
					_attackEventValue.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.SecondaryAttack, _attackEventValue);
					_secondaryAttack = value;
				}
			}
		}
		private bool _hazardActivation;
		public bool HazardActivation
		{
			get { return _hazardActivation; }
			set {
				lastEventSuccess = false;
				if (value != _hazardActivation)
				{
					_attackEventValue.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.HazardActivation, _attackEventValue);
				}
				_hazardActivation = value;
			}
		}
		private bool _specialAttack;
		public bool SpecialAttack
		{
			get { return _specialAttack; }
			set {
				lastEventSuccess = false;
				if (_specialAttack != value)
				{
					_attackEventValue.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.SpecialAttack, _attackEventValue);
				}
				_specialAttack = value;
			}
		}
		private bool _primaryGadget;
		public bool PrimaryGadget
		{
			get { return _primaryGadget; }
			set
			{
				lastEventSuccess = false;
				if (_primaryGadget != value)
				{
					_attackEventValue.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.PrimaryGadget, _attackEventValue);
				}
				_primaryGadget = value;
			}
		}
		private bool _secondaryGadget;
		public bool SecondaryGadget
		{
			get { return _secondaryGadget; }
			set
			{
				lastEventSuccess = false;
				if (_secondaryGadget != value)
				{
					_attackEventValue.value = value;
					_SendControllerEvent(BossAvatar.AvatarEvent.SecondaryGadget, _attackEventValue);
				}
				_secondaryGadget = value;
			}
		}

		//-----------------------------
		//
		// Get
		//
		//-----------------------------

		private bool _specialPrimaryTriggerEnabled;
		private bool _specialSecondaryTriggerEnabled;

		private Transform _transform;
		private Transform _controller;

		/// <summary>
		/// Created lazily as a separate, unparented object at the body's position on the
		/// environment-detection layer; FixedUpdate later parents it to whatever ground the raycast
		/// hits.
		/// </summary>
		public Transform Controller
		{
			get {
				if (_controller == null)
				{
					_controller = new GameObject(gameObject.name + "(Controller)").transform;
					_controller.position = transform.position;
					_controller.gameObject.layer = PhysicsUtils.c_layer_EnvDetection;
				}
				return _controller;
			}
		}
		private Rigidbody _rigidbody;
		/// <summary>
		/// Raising maxAngularVelocity keeps Unity from clamping the angular velocities FixedUpdate
		/// and SetRotation assign.
		/// </summary>
		public Rigidbody MyRigidbody
		{
			get {
				if (_rigidbody == null)
				{
					_rigidbody = GetComponent<Rigidbody>();
					_rigidbody.maxAngularVelocity = float.MaxValue;
				}
				return _rigidbody;
			}
		}
		private Collider[] _colliders;
		protected Collider[] MyColliders
		{
			get {
				if (_colliders == null)
				{
					_colliders = GetComponents<Collider>();
				}
				return _colliders;
			}
		}

		private void Awake()
		{
			instance = this;
			_transform = transform;
			MyRigidbody.maxDepenetrationVelocity = maxDepenetrationVelocity;
		}

		/// <summary>
		/// Private and not called in this class; Unity's SendMessage can reach it by name.
		/// </summary>
		private void SetCharacter( IPlayerCharacter character )
		{
			_character = character;
		}

		/// <summary>
		/// Without a match manager the controller stays enabled from the start; with one it waits
		/// disabled, and optionally frozen in place, for the PLAY state.
		/// </summary>
		private void Start()
		{
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged += _OnMatchStateChange;
				// Disable controls at start. Controls are enabled if the match state reigisters a START MATCH event.
				enabled = false;
				if (freezePositionBeforeStart)
				{
					SetRigidbodyConstraints(true);
				}
			}
			_normalizedVelocity = Vector3.zero;
			_turnSpeed = 0f;
		}

		/// <summary>
		/// Toggles only the position freeze; X and Z rotation are frozen on every call so the body
		/// can only yaw.
		/// </summary>
		public void SetRigidbodyConstraints(bool value)
		{
			if (value)
			{
				MyRigidbody.constraints |= RigidbodyConstraints.FreezePosition;
			}
			else
			{
				MyRigidbody.constraints &= ~RigidbodyConstraints.FreezePosition;
			}
			MyRigidbody.constraints |= RigidbodyConstraints.FreezeRotationZ;
			MyRigidbody.constraints |= RigidbodyConstraints.FreezeRotationX;
		}
		private void OnDestroy()
		{
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= _OnMatchStateChange;
			}
			_Shutdown();
			instance = null;
		}

		//-----------------------------
		//
		// Methods
		//
		//-----------------------------

		public void OnToggleCollision(bool value)
		{
			if (MyColliders == null) return;
			foreach (Collider c in MyColliders)
			{
				c.enabled = value;
			}
		}
		
		/// <summary>
		/// Casts from one unit above the body with unlimited range and moves the transform, not the
		/// rigidbody, onto the hit; with no hit the position is unchanged.
		/// </summary>
		public void PlaceOnGround()
		{
			_groundCheckRay = new Ray(MyRigidbody.position + Vector3.up, Vector3.down);
			if (Physics.Raycast(_groundCheckRay, out _groundCheckHit, float.MaxValue, groundMask))
			{
				transform.position = _groundCheckHit.point;
			}
		}

		/// <summary>
		/// The single exit for events: nothing is sent while the component is disabled, which
		/// includes the time before the match reaches PLAY, or while SendAvatarEvents is false.
		/// </summary>
		private void _SendControllerEvent( BossAvatar.AvatarEvent e, IEventData data )
		{
			if (!enabled || !_events)
			{
				return;
			}
			if (OnControllerEvent != null)
			{
				OnControllerEvent((int)e, data);
			}
		}

		/// <summary>
		/// States other than PLAY and END are ignored.
		/// </summary>
		private void _OnMatchStateChange( MatchManager.State state )
		{
			switch ( state )
			{
			case MatchManager.State.PLAY:
				_OnMatchStart();
				break;
			case MatchManager.State.END:
				_OnMatchEnd();
				break;
			}
		}

		private void _OnMatchStart()
		{
			enabled = true;
			if (freezePositionBeforeStart)
			{
				SetRigidbodyConstraints(false);
			}
		}

		private void _OnMatchEnd()
		{
			_Shutdown();
		}

		/// <summary>
		/// Order matters: the Turn reset and EndGame events are sent before enabled is cleared,
		/// since _SendControllerEvent drops events once disabled. When OnDestroy calls this after a
		/// match end, the controller is already disabled and both events are dropped.
		/// </summary>
		private void _Shutdown()
		{
			if (_cursor)
			{
				Destroy(_cursor.gameObject);
			}
			_turnSpeed = 0f;
			_turnEventData.value = 0f;
			_SendControllerEvent(BossAvatar.AvatarEvent.Turn, _turnEventData);
			if (MyRigidbody)
			{
				MyRigidbody.velocity = Vector3.zero;
				MyRigidbody.angularVelocity = Vector3.zero;
				MyRigidbody.constraints |= RigidbodyConstraints.FreezePosition;
			}
			_SendControllerEvent(BossAvatar.AvatarEvent.EndGame, BoolEventData.c_True);
			enabled = false;
		}

		private void Update()
		{
			if (useTarget && _cursor)
			{
				// Set the target to the cursor
				// Convert the cursor into Avatar Movement Input
				TargetPosition = _cursor.GetPosition().WithY(transform.position.y);
				Turn = _turnToTarget;
				// x carries the turn direction, y the speed against half of followTargetSpeed: at
				// 5 units/s with followTargetSpeed 10, y is 1.
				_movementUpdateData.value = new Vector2(_turnToTarget, MyRigidbody.velocity.magnitude * 2f / followTargetSpeed);
				_SendControllerEvent(BossAvatar.AvatarEvent.MovementUpdate, _movementUpdateData);
			}

			// While held, the attack is re-sent as true every frame, on top of the change event
			// from the setter.
			if (continuousPrimaryAttack && _primaryAttack)
			{
				_SendControllerEvent(BossAvatar.AvatarEvent.PrimaryAttack, BoolEventData.c_True);
			}
			if (continuousSecondaryAttack && _secondaryAttack)
			{
				_SendControllerEvent(BossAvatar.AvatarEvent.SecondaryAttack, BoolEventData.c_True);
			}
		}
		
		private void FixedUpdate()
		{
			if (snapControllerGizmo)
			{
				// With maxControllerDist 2, a controller left 3 units away by moving ground is
				// snapped back onto the body.
				if ((Controller.position - (MyRigidbody.position + Vector3.down * groundSkin)).magnitude > maxControllerDist)
				{
					Controller.position = MyRigidbody.position;
				}
			}
			
			if (MovementDisablers <= 0 && followTargetSpeed > 0f)
			{
				Vector3 dirToTarget = (TargetPosition - _rigidbody.position);
				float dist = dirToTarget.magnitude;
				
				// With thresholds (1, 4), distance 2.5 gives scale 0.5 and a velocity of
				// followTargetSpeed × 0.5 × speedMultiplier toward the target; at 1 or closer the
				// scale is 0 and the current velocity is left as it is, so the division by dist
				// never runs at distance zero while x is positive.
				float speedScale = Mathf.Clamp01(Mathf.InverseLerp(followTargetDistThresholds.x, followTargetDistThresholds.y, dist));
				// Set the velocity
				if (speedScale > 0f)
				{
					MyRigidbody.velocity = (dirToTarget / dist) * (followTargetSpeed * speedScale * speedMultiplier);
				}
			}

			if (groundRaycheck)
			{
				// The ray starts one unit up, so hit distance minus 1 is the gap under the body: a
				// hit at 1.5 with groundSkin 0.1 leaves 0.4, and the body is moved down onto the
				// hit point.
				_groundCheckRay = new Ray(MyRigidbody.position + Vector3.up, Vector3.down);
				if (Physics.Raycast(_groundCheckRay, out _groundCheckHit, groundCheckDistance, groundMask))
				{
					// Parenting the controller to the hit collider lets it ride moving ground;
					// with no hit, or with the check off, it is unparented.
					ReparentController(_groundCheckHit.collider.transform);
					if (_groundCheckHit.distance - 1f - groundSkin > 0f)
					{
						MyRigidbody.MovePosition(_groundCheckHit.point);
					}
				}
				else
				{
					ReparentController(null);
				}
			}
			else
			{
				ReparentController(null);
			}
			
			// Set the rotation
			if (!overrideRotation)
			{
				if (RotationDisablers <= 0 && this.turnLerpSpeed > 0f)
				{
					if (useTarget && _cursor)
					{
						Vector3 lookDir = (_cursor.transform.position - MyRigidbody.transform.position).WithY(0);

						// Only turn when the cursor is far enough from the boss
						bool turning = true;
						if (lookDir.magnitude > this.turnDistThreshold)
						{
							Quaternion targetRot = Quaternion.LookRotation(lookDir, Vector3.up);
							// Angle thresholds (5, 15): a 10° gap gives scale 0.5, which halves
							// the slerp step and sets _turnToTarget to ±0.5 by the side of the yaw
							// difference.
							float scale = Mathf.Clamp01(Mathf.InverseLerp(turnAngleThresholds.x, turnAngleThresholds.y,
								Quaternion.Angle(MyRigidbody.rotation, targetRot)));
							
							if (scale > 0f)
							{
								_turnToTarget = Mathf.Sign(Mathf.DeltaAngle(MyRigidbody.rotation.eulerAngles.y, targetRot.eulerAngles.y)) * scale;
								// Slerp the rotation from current look dir to target
								Quaternion rot = Quaternion.Slerp(MyRigidbody.rotation, targetRot, this.turnLerpSpeed * Time.fixedDeltaTime * scale);
								// Angular y becomes the yaw difference in degrees between the
								// current and the slerped rotation, so the physics step performs
								// the turn.
								MyRigidbody.angularVelocity = Vector3.zero.WithY(Mathf.DeltaAngle(MyRigidbody.rotation.eulerAngles.y, rot.eulerAngles.y));
							}
							else
							{
								turning = false;
							}
						}
						else
						{
							turning = false;
						}

						if (!turning)
						{
							_turnToTarget = 0f;
							MyRigidbody.angularVelocity = Vector3.zero;
						}
					}
					else
					{
						// Manual mode: the turn input's magnitude is shaped by lookCurve with its
						// sign kept, then scaled by the step time and
						// BossAvatar.instance.turnDegrees, so BossAvatar.instance must exist.
						MyRigidbody.angularVelocity = new Vector3(0f,
							(Mathf.Sign(_turnSpeed) * lookCurve.Evaluate(Mathf.Abs(_turnSpeed)) *
							Time.fixedDeltaTime * BossAvatar.instance.turnDegrees), 0.0f);
					}
				}
				else
				{
					MyRigidbody.angularVelocity = Vector3.zero;
				}
			}
		}

		public void MoveToPosition(Vector3 pos)
		{
			MyRigidbody.MovePosition(pos);
		}
		public void MoveTowards(Vector3 pos)
		{
			// Velocity that covers the whole gap in one physics step: 0.2 units with a 0.02 s step
			// gives 10 units/s.
			MoveVelocity((pos - MyRigidbody.position) / Time.fixedDeltaTime);
		}
		public void Rotate(Quaternion rotation)
		{
			MyRigidbody.MoveRotation(rotation);
		}

		public void MoveVelocity(Vector3 velocity)
		{
			MyRigidbody.velocity = velocity;
		}

		/// <summary>
		/// Each axis of angular velocity is the shortest signed angle to the target rotation on
		/// that axis, in degrees.
		/// </summary>
		public void SetRotation(Quaternion rotation)
		{
			Vector3 euler;
			euler.x = Mathf.DeltaAngle(MyRigidbody.rotation.eulerAngles.x, rotation.eulerAngles.x);
			euler.y = Mathf.DeltaAngle(MyRigidbody.rotation.eulerAngles.y, rotation.eulerAngles.y);
			euler.z = Mathf.DeltaAngle(MyRigidbody.rotation.eulerAngles.z, rotation.eulerAngles.z);
			MyRigidbody.angularVelocity = euler;
		}

		public Vector2 GetNormalizedVelocity()
		{
			return _normalizedVelocity;
		}

		private void ReparentController(Transform parent)
		{
			// Reparents only on a change, so the global scale reset runs once per new parent.
			if (Controller.parent != parent)
			{
				Controller.parent = parent;
				Controller.SetGlobalScale(Vector3.one);
			}
		}

		/// <summary>
		/// Needs _character set. With onlyParameters, only speeds and thresholds are copied and the
		/// cursor multiplier reset; a full refresh also rebuilds the addon and cursor. Parameters
		/// are cast with as, giving null for non-boss parameters, while the configuration cast
		/// throws if it is not a BossAvatarConfiguration.
		/// </summary>
		public void RefreshConfigValue( bool onlyParameters=false )
		{
			BossParameters param = _character.Parameters as BossParameters;
			AvatarConfiguration gameConfig = _character.GameConfiguration;

			followTargetSpeed = param.moveSpeed;
			turnLerpSpeed = param.turnSpeed;
			followTargetDistThresholds = param.followTargetDistThresholds;
			turnAngleThresholds = param.turnAngleThresholds;
			if (this.Cursor != null)
			{
				this.Cursor.SpeedMultiplier = 1f;
			}

			if (onlyParameters)
			{
				return;
			}

			GameObject controllerAddon = ((BossAvatarConfiguration)gameConfig).controllerAddon;
			if (controllerAddon != null)
			{
				// The instance is renamed to the prefab's name, so this check keeps the same addon
				// across refreshes and replaces it only when a different prefab is configured.
				if (_addon == null || _addon.name != controllerAddon.name)
				{
					if (_addon)
					{
						DestroyImmediate(_addon.gameObject);
					}
					_addon = Instantiate(controllerAddon, transform).GetComponent<BossControllerAddon>();
					_addon.transform.Defaults(true, true, true);
					_addon.gameObject.name = controllerAddon.name;
					_addon.Setup(this);
				}
			}

			// A new cursor is made on every full refresh, replacing the previous one.
			if (useTarget && gameConfig.cursor)
			{
				if (_cursor)
				{
					Destroy(_cursor.gameObject);
				}
				GameObject cursor = Instantiate(gameConfig.cursor);
				cursor.transform.position = Vector3.zero;
				_cursor = cursor.GetComponent<BossCursor>();
				_cursor.Setup(this);
				// Delivers the character to the new cursor by message; DontRequireReceiver keeps a
				// cursor without SetCharacter from raising an error.
				cursor.SendMessage("SetCharacter", _character, SendMessageOptions.DontRequireReceiver);
			}
		}


		public void ToggleSpecialAttackPrimaryTrigger(bool value)
		{
			_specialPrimaryTriggerEnabled = value;
		}

		public void ToggleSpecialAttackSecondaryTrigger(bool value)
		{
			_specialSecondaryTriggerEnabled = value;
		}

		/// <summary>
		/// Both trigger flags start false, so nothing is sent until the matching Toggle method
		/// enables them.
		/// </summary>
		public void SpecialAttackPrimaryTrigger()
		{
			if (_specialPrimaryTriggerEnabled)
			{
				_SendControllerEvent(BossAvatar.AvatarEvent.SpecialAttackPrimaryTrigger, BoolEventData.c_True);
			}
		}

		public void SpecialAttackSecondaryTrigger()
		{
			if (_specialSecondaryTriggerEnabled)
			{
				_SendControllerEvent(BossAvatar.AvatarEvent.SpecialAttackSecondaryTrigger, BoolEventData.c_True);
			}
		}
	}
}
