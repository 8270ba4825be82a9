/*
 * Turns the boss player's Rewired input into movement for the BossCursor on the same object.
 * Update clears the cursor's Horizontal and Vertical each frame and then runs the delegate chosen
 * by _SetInputCallbacks, so a filter with aiming off leaves the cursor still. _UpdateCursorAxis
 * finds the last used controller, and _CheckForAxisInputs reads stick or key axes, falling back to
 * mouse deltas while those stay inside the dead zone. With positionRaycast on, mouse deltas also
 * move the cursor's DesiredPosition across a ground plane.
 */
using UnityEngine;


namespace TalviNix
{
	public class BossCursorInput : MonoBehaviour
	{
		[Header("General")]
		public float mouseSensitivityScale = 10.0f;
		public float joySensitivityScale = 10.0f;
		public InputAxisCurves cursorMoveCurves;

		[Range(0.0f, 1.0f)]
		public float deadZone = 0.1f;

		[Range(0.0f, 10.0f)]
		public float mouseDeltaDeadZone = 1.0f;

		[Header("Position")]
		public bool positionRaycast = false;
		public LayerMask mapBoundaryMask;

		[Header("Input Axes")]
		public string mouseAxisX = "MouseAxis1";
		public string mouseAxisY = "MouseAxis2";
		public string controllerAxisX = "LookHorizontal";
		public string controllerAxisY = "LookVertical";
		public string altControllerAxisX = "LookHorizontal";
		public string altControllerAxisY = "LookVertical";

		public float boundaryCheckHeight = 2.0f;

		protected Rewired.Player _player = null;
		protected BossCursor _cursor = null;
		protected Rewired.Controller _playerController = null;

		protected Vector2 _inputAxis = Vector2.zero;
		private System.Action _cursorUpdate = null;
		private BossInputFilter _filter = null;

		private Vector3 _raycastPosition = Vector3.zero;

		protected float _xAxis = 0.0f;
		protected float _yAxis = 0.0f;

		protected Plane _groundPlane;
		protected Vector2 _cursorPos = Vector2.zero;

		public InputFilter Filter
		{
			get => _filter;
			set
			{
				// A filter that is not a BossInputFilter becomes null here, which
				// _SetInputCallbacks treats as aiming allowed.
				_filter = value as BossInputFilter;
				_SetInputCallbacks();
			}
		}

		public virtual void Awake()
		{
			_cursor = GetComponent<BossCursor>();

			if (positionRaycast)
			{
				_groundPlane = new Plane(Vector3.up, 0.0f);
			}
		}

		private void SetCharacter(IPlayerCharacter character)
		{
			// Non-human room players never get a Rewired player, so Update returns early for them.
			if (character.RoomPlayer.IsHuman())
			{
				_player = Rewired.ReInput.players.GetPlayer(character.RoomPlayer.Description.localId);
			}

			_SetInputCallbacks();
		}
		
		private void _SetInputCallbacks()
		{
			if (_filter == null || _filter.aim)
			{
				_cursorUpdate = _UpdateCursorAxis;
			}
			else
			{
				_cursorUpdate = () => { };
			}
		}

		public virtual void Update()
		{
			if (_player == null)
			{
				return;
			}

			if (_cursor == null || !_cursor.input)
			{
				return;
			}

			_cursor.Horizontal = 0.0f;
			_cursor.Vertical = 0.0f;

			_cursorUpdate();
		}

		// ********************************
		// CHECK INPUTS
		// ********************************

		/// <summary>
		/// Keys and Mouse. FPS mouse deltas.
		/// </summary>
		protected virtual void _CheckForMouseInputs()
		{
			_inputAxis.x = _player.GetAxis(mouseAxisX);
			_inputAxis.y = _player.GetAxis(mouseAxisY);

			// The dead zone compares the length of the raw delta: (0.6, 0.8) has length 1.0, which
			// does not exceed the default 1.0 and is ignored.
			if (_inputAxis.magnitude > mouseDeltaDeadZone)
			{
				_inputAxis *= GetSensitivityScale(Rewired.ControllerType.Mouse);
				_xAxis = _inputAxis.x;
				_yAxis = _inputAxis.y;

				if (positionRaycast)
				{
					var prevPos = _cursor.DesiredPosition;
					// The current target is projected to screen space, offset by the scaled delta
					// in pixels and cast back onto the ground plane.
					_cursorPos = GameCamera.instance.Cam.WorldToScreenPoint(prevPos);
					_cursorPos.x += _xAxis;
					_cursorPos.y += _yAxis;

					Ray ray = GameCamera.instance.Cam.ScreenPointToRay(_cursorPos);

					float enter = 0.0f;
					if (_groundPlane.Raycast(ray, out enter))
					{
						// The hit point is kept when no boundary mask is set, or when a ray from
						// boundaryCheckHeight above the origin, cast along pos's direction for
						// pos.magnitude minus one (at least zero), hits nothing on the mask;
						// otherwise the old position is written back.
						var pos = ray.GetPoint(enter);
						RaycastHit hit;
						// check if line of sight
						if (mapBoundaryMask == 0 || !Physics.Raycast(Vector3.up * boundaryCheckHeight, pos, out hit, Mathf.Max((pos.magnitude - 1.0f), 0.0f), mapBoundaryMask))
						{
							prevPos = pos;
						}
						_cursor.DesiredPosition = prevPos;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Joysticks. FPS mouse deltas are ignored if joystick has future inputs.
		/// </summary>
		protected virtual void _CheckForAxisInputs()
		{
			// Keyboard and mouse: the alternate key axes are read first, and mouse deltas only
			// while those stay inside the dead zone, so keys take priority over mouse movement.
			if (_playerController.type == Rewired.ControllerType.Mouse || _playerController.type == Rewired.ControllerType.Keyboard)
			{
				if (deadZone > 0.0f && _inputAxis.magnitude < deadZone)
				{
					_inputAxis.x = _player.GetAxis(altControllerAxisX);
					_inputAxis.y = _player.GetAxis(altControllerAxisY);
				}

				if (_inputAxis.magnitude < deadZone)
				{
					_CheckForMouseInputs();
				}
			}
			else
			{
				// Sticks fall back to the alternate pair when the primary look axes sit inside the
				// dead zone; only this branch applies the joystick sensitivity.
				_inputAxis.x = _player.GetAxis(controllerAxisX);
				_inputAxis.y = _player.GetAxis(controllerAxisY);

				if (deadZone > 0.0f && _inputAxis.magnitude < deadZone)
				{
					_inputAxis.x = _player.GetAxis(altControllerAxisX);
					_inputAxis.y = _player.GetAxis(altControllerAxisY);
				}

				_inputAxis *= GetSensitivityScale(Rewired.ControllerType.Joystick);
			}

			if (deadZone > 0.0f && _inputAxis.magnitude < deadZone)
			{
				return;
			}

			// Only the response curves map _inputAxis into _xAxis and _yAxis, so without
			// cursorMoveCurves stick and key input produce no cursor movement.
			if (cursorMoveCurves)
			{
				cursorMoveCurves.GetAxis(_inputAxis.x, _inputAxis.y, out _xAxis, out _yAxis);
			}
		}

		private void _UpdateCursorAxis()
		{
			_inputAxis.x = _inputAxis.y = 0.0f;
			_xAxis = _yAxis = 0.0f;

			_playerController = _player.controllers.GetLastActiveController();
			if (_playerController == null)
			{
				return;
			}

			_CheckForAxisInputs();

			_xAxis = -_xAxis;
			_yAxis = -_yAxis;

			_cursor.Horizontal = _xAxis;
			_cursor.Vertical = _yAxis;
		}

		/// <summary>
		/// Keyboard and mouse share the mouse scale; every other type counts as joystick. The user
		/// setting multiplies the inspector scale, e.g. 10 × 0.5 = 5.
		/// </summary>
		public float GetSensitivityScale(Rewired.ControllerType controllerType)
		{
			if (controllerType == Rewired.ControllerType.Keyboard ||
			controllerType == Rewired.ControllerType.Mouse)
			{
				return mouseSensitivityScale * PlatformManager.Instance.GameSettings.mouseSensitivityLevel.Value;
			}
			else
			{
				return joySensitivityScale * PlatformManager.Instance.GameSettings.joySensitivityLevel.Value;
			}
		}
	}
}
