/*
 * Turns one Rewired player's buttons and axes into state on the HeroController attached to the
 * same object. SetCharacter finds the Rewired player for the character's local id, then
 * _SetInputEvents clears old callbacks, resets the controller's input state, and registers button
 * callbacks and per-frame poll delegates allowed by the Filter. Button callbacks set attack,
 * ability, aim-mode and evade values as Rewired raises events, while LateUpdate polls movement and
 * look axes. Look input goes to the third-person camera rig when updateAimToCamera is set and
 * Awake found one, and to the controller's Heading otherwise. Awake must run before any binding,
 * since every handler writes through _controller.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class HeroInput3RDPerson : MonoBehaviour
	{
		[Header( "Movement" )]
		public string strafeAxis = "Horizontal";
		public string forwardAxis = "Vertical";
		public string lookHorizAxis = "LookHorizontal";
		public string lookVertAxis = "LookVertical";
		
		[Header( "Actions" )]
		public string primaryAttack = "PrimaryAttack";
		public string secondaryAttack = "SecondaryAttack";
		public string rageAttack = "SpecialAttack";
		public string evade = "Evade";
		public string autoAim = "AutoAim";
		public string manualAim = "ManualAim";
		public string abilityActivate = "AbilityActivate";
		
		public bool worldSpaceEvade = true;
		
		//Vertical Sens modifier
		public float verticalSensModifier = 0.2f;
		
		//Input Curves
		[Header( "Input Curves" )]
		public AnimationCurve lookDeltaCurve;

		public float priAttackAxisThreshold;
		public float secAttackAxisThreshold;
		public float evadeAxisThreshold;
		
		//Camera settings
		[Header( "Camera" )]
		//Does this hero's controller update aim (heading) to the camera rig?
		public bool updateAimToCamera = true;
		
		[Header( "Switch" )]

		public float accelRangeHorizMin = -0.3f;
		public float accelRangeHorizMax = 0.3f;
		public float accelRangeVertMin = -0.8f;
		public float accelRangeVertMax = 0.8f;
		public float deadzoneHoriz = 0.1f;
		public float deadzoneVert = 0.8f;
		public float accelSmoothing = 0.1f;
		private Vector3 _currHeading = Vector3.zero;
		private Vector3 _newHeading = Vector3.zero;
		private Vector3 _acc = Vector3.zero;
		private Vector3 _moveDir = Vector3.zero;

		private ThirdPersonVikingCamera _thirdPersonVikingCamera;

		private HeroController _controller;

		private Rewired.Player _player;

		private InputFilter _filter;

		/// <summary>
		/// Setting the filter rebuilds all bindings at once; before SetCharacter has found a player
		/// the rebuild returns early, and the stored filter is applied when SetCharacter runs.
		/// </summary>
		public InputFilter Filter
		{
			get { return _filter; }
			set
			{
				_filter = value;
				_SetInputEvents();
			}
		}

/// <summary>
/// Per-frame poll delegates chosen by _SetInputEvents; an empty lambda stands in when the filter
/// disables movement or aim, so LateUpdate calls both without checks.
/// </summary>
private System.Action _movementUpdate;
private System.Action _aimUpdate;


		private Vector2 _heading;
		private Vector2 _headingDelta;
		private Vector2 _headingOrigin;

		/// <summary>
		/// Looks up the Rewired player whose id is the character's local id, then registers that
		/// player's input events.
		/// </summary>
		private void SetCharacter( IPlayerCharacter character )
		{
			int playerId = character.RoomPlayer.Description.localId;

			_player = Rewired.ReInput.players.GetPlayer( playerId );
			_SetInputEvents(); 
		}
		
		private void _SetInputEvents()
		{
			if ( _player == null )
			{
				return;
			}

			// Clearing first stops repeated calls, one per Filter change, from stacking duplicate
			// callbacks. The controller resets keep a button whose callback is no longer
			// registered from staying latched on.
			_player.ClearInputEventDelegates();
			_controller.PrimaryAttack = false;
			_controller.SecondaryAttack = false;
			_controller.AutoAimClosest = false;
			_controller.SpecialAttack = false;
			_controller.RelativeHeading = false;
			_controller.ForwardSpeed = 0;
			_controller.Strafe = 0;
			_controller.Evade = Vector2.zero;
			_controller.AbilityActivation = false;

			if ( _filter != null )
			{
				if ( _filter.evade )
				{
					_player.AddInputEventDelegate( _OnEvade, Rewired.UpdateLoopType.Update, evade );
				}

				if ( _filter.primaryAttack )
				{
					_player.AddInputEventDelegate( _OnPrimaryAttack, Rewired.UpdateLoopType.Update, primaryAttack );
				}

				if ( _filter.secondaryAttack )
				{
					_player.AddInputEventDelegate( _OnSecondaryAttack, Rewired.UpdateLoopType.Update, secondaryAttack );
				}

				if ( _filter.rageAbility )
				{
					_player.AddInputEventDelegate( _OnSpecialAttack, Rewired.UpdateLoopType.Update, rageAttack );
				}

				if ( _filter.classAbility )
				{
					_player.AddInputEventDelegate( _OnAbilityActivate, Rewired.UpdateLoopType.Update, abilityActivate );
				}

				if ( _filter.manualAim )
				{
					_player.AddInputEventDelegate( _OnManualAim, Rewired.UpdateLoopType.Update, manualAim );
				}

				if ( _filter.autoAim )
				{
					_player.AddInputEventDelegate( _OnAutoAimActivate, Rewired.UpdateLoopType.Update, autoAim );
				}

				if ( _filter.aim )
				{
					_aimUpdate = _UpdateAim;
				}
				else
				{
					_aimUpdate = () => {};
				}

				if ( _filter.movement )
				{
						_movementUpdate = _UpdateMovement;
				}
				else
				{
					_movementUpdate = () => {}; 
				}
			}
			else
			{
				// With no filter, every action callback and both poll delegates are enabled.
				_player.AddInputEventDelegate( _OnEvade, Rewired.UpdateLoopType.Update, evade );
				_player.AddInputEventDelegate( _OnPrimaryAttack, Rewired.UpdateLoopType.Update, primaryAttack );
				_player.AddInputEventDelegate( _OnSecondaryAttack, Rewired.UpdateLoopType.Update, secondaryAttack );
				_player.AddInputEventDelegate( _OnSpecialAttack, Rewired.UpdateLoopType.Update, rageAttack );
				_player.AddInputEventDelegate( _OnManualAim, Rewired.UpdateLoopType.Update, manualAim );
				_player.AddInputEventDelegate( _OnAbilityActivate, Rewired.UpdateLoopType.Update, abilityActivate );
				_player.AddInputEventDelegate( _OnAutoAimActivate, Rewired.UpdateLoopType.Update, autoAim );

				_aimUpdate = _UpdateAim;
				_movementUpdate = _UpdateMovement;
			}


		}

		/// <summary>
		/// The press switches the controller to relative heading and records the mouse's screen
		/// position at that moment as the origin; the release switches relative heading off.
		/// </summary>
		private void _OnManualAim( Rewired.InputActionEventData data )
		{
			if ( data.GetButtonDown() )
			{
				_controller.RelativeHeading = true;
				_headingOrigin = _player.controllers.Mouse.screenPosition;
			}

			if ( data.GetButtonUp() )
			{
				_controller.RelativeHeading = false;
			}

		}

		/// <summary>
		/// Attack flags follow the held state on each event, not press and release edges.
		/// </summary>
		private void _OnPrimaryAttack( Rewired.InputActionEventData data )
		{
			_controller.PrimaryAttack = data.GetButton();
		}

		private void _OnSecondaryAttack( Rewired.InputActionEventData data )
		{
			_controller.SecondaryAttack = data.GetButton();
		}

		private void _OnAbilityActivate( Rewired.InputActionEventData data )
		{
			if ( data.GetButtonDown() )
			{
				_controller.AbilityActivation = true;
			}

			if ( data.GetButtonUp() )
			{
				_controller.AbilityActivation = false;
			}

		}
		private void _OnAutoAimActivate( Rewired.InputActionEventData data )
		{
			if ( data.GetButtonDown() )
			{
				_controller.AutoAimClosest = true;
			}

			if ( data.GetButtonUp() )
			{
				_controller.AutoAimClosest = false;
			}

		}

		private void _OnSpecialAttack( Rewired.InputActionEventData data )
		{
			if ( data.GetButtonDown() )
			{
				_controller.SpecialAttack = true;
			}

			if ( data.GetButtonUp() )
			{
				_controller.SpecialAttack = false;
			}

		}

		private void _UpdateMovement()
		{
			_controller.ForwardSpeed = _player.GetAxis( forwardAxis );
			_controller.Strafe = _player.GetAxis( strafeAxis );
		}

		/// <summary>
		/// A joystick uses the joystick sensitivity setting, and any other controller type uses the
		/// mouse setting. With no active controller this returns 0, which zeroes the look output in
		/// _UpdateAim.
		/// </summary>
		private float _GetSensitivity()
		{
			Rewired.Controller controller = _player.controllers.GetLastActiveController();

			if ( controller != null )
			{
				if ( controller.type == Rewired.ControllerType.Joystick )
				{
					return PlatformManager.Instance.GameSettings.joySensitivityLevel.Value;
				}
				else
				{
					return PlatformManager.Instance.GameSettings.mouseSensitivityLevel.Value;
				}
				
			}

			return 0.0f;
		}

		private void _UpdateAim()
		{
			
			int control = 1;
			float horiz = 0f;
			float vert = 0f;
			
			if ( control != 0 )
			{
				horiz = _player.GetAxis( lookHorizAxis );
				// invertVertical true keeps the axis sign and false negates it.
				vert = _player.GetAxis( lookVertAxis ) * ( PlatformManager.Instance.GameSettings.invertVertical.Value ? 1 : -1 );
			}

			float sensitivity = _GetSensitivity();
			
			// Each axis is scaled by sensitivity and by the curve evaluated at its own magnitude.
			// Example: horiz 0.5, sensitivity 2, curve(0.5) 0.8 gives 0.8; the same values on the
			// vertical axis, times 0.2, give 0.16.
			_heading.x = horiz * sensitivity * lookDeltaCurve.Evaluate( Mathf.Abs( horiz ) );
			_heading.y = vert * sensitivity * lookDeltaCurve.Evaluate( Mathf.Abs( vert ) ) * verticalSensModifier;

			if ( updateAimToCamera && _thirdPersonVikingCamera != null )
			{
				// The camera receives look input only while the match is in PLAY; otherwise it
				// gets zero, so it holds still.
				if ( GameManagers.Match != null && GameManagers.Match.GetState() == MatchManager.State.PLAY )
				{
					_thirdPersonVikingCamera.InputLook = _heading;
				}
				else
				{
					_thirdPersonVikingCamera.InputLook = Vector2.zero;
				}
				
			}
			else
			{
				_controller.Heading = _heading;
			}

			

		}

		private void LateUpdate()
		{
			if ( _player == null )
			{
				return;
			}

			// Movement is polled before aim on each frame.
			_movementUpdate();
			_aimUpdate();
			
			
		}

		private void _OnEvade( Rewired.InputActionEventData data )
		{
			_OnEvade( data.GetButton() );
		}

		/// <summary>
		/// While held, evade follows the projected movement if either axis exceeds 0.1 in
		/// magnitude; otherwise it is the negated XZ of the controller's Direction. Release sets it
		/// to zero.
		/// </summary>
		private void _OnEvade( bool value )
		{
			if ( value )
			{
				if ( Mathf.Abs( _controller.ForwardSpeed ) > 0.1f || Mathf.Abs( _controller.Strafe ) > 0.1f )
				{
					_controller.Evade = GetProjectedMovementVector();
				}
				else
				{
					_controller.Evade = -new Vector2( _controller.Direction.x, _controller.Direction.z );
				}	

			}
			else
			{
				_controller.Evade = Vector2.zero;
			}
		}

		//Projected player input
		public Vector2 GetProjectedMovementVector()
		{
			// Camera axes are flattened to the ground plane and renormalized, so camera pitch does
			// not shrink the movement vector.
			var camForward = GameCamera.instance.transform.forward.WithY(0).normalized;
			var camRight = GameCamera.instance.transform.right.WithY(0).normalized;

			_moveDir = (camForward*_controller.ForwardSpeed + camRight*_controller.Strafe).normalized;

			// Zero when both axes are zero or cancel out; the hero's forward then serves as the
			// direction.
			if ( _moveDir == Vector3.zero )
			{
				_moveDir = _controller.transform.forward;
			}
			
			if ( worldSpaceEvade )
			{
				// Moves world z into y, so the returned Vector2 is the XZ direction; the
				// conversion drops z.
				_moveDir.y = _moveDir.z;
				_moveDir.z = 0;
				return _moveDir;
			}
			else
			{
				float moveFwdDot = Vector3.Dot( _moveDir, _controller.transform.forward );
				float moveRightDot = Vector3.Dot(_moveDir, _controller.transform.right);

				var moveVec = Vector3.zero;

				// Snaps to one axis relative to the hero: forward or back wins only when its dot
				// exceeds the sideways dot by more than 0.1. Example: forward 0.6 and right 0.55
				// gives 0.6 > 0.65, false, so the result is (1, 0).
				bool switchMoveFwdToRight = Mathf.Abs( moveFwdDot ) > Mathf.Abs( moveRightDot ) + 0.1f;

				moveVec.x = switchMoveFwdToRight ? 0f : Mathf.Sign( moveRightDot ) ;
				moveVec.y = switchMoveFwdToRight ? Mathf.Sign( moveFwdDot ) : 0f;

				return moveVec;

			}
		}
		
		/// <summary>
		/// The camera rig is kept only when the global game camera is a ThirdPersonVikingCamera;
		/// otherwise it stays null and aim goes to the controller's Heading.
		/// </summary>
		private void Awake()
		{
			_controller = GetComponent<HeroController>();
			_controller.lookAtBoss = false;

			_thirdPersonVikingCamera = GameCamera.instance as ThirdPersonVikingCamera;
		}

		/// <summary>
		/// Removes this component's callbacks so the Rewired player no longer calls into it after
		/// destruction.
		/// </summary>
		private void OnDestroy()
		{
			if ( _player != null )
			{
				_player.ClearInputEventDelegates();
			}
		}
	}
}
