/*
 * Changes keyboard-and-mouse aiming so that key axes above the dead zone also raise the attached
 * controller's primary or secondary attack flag, as configured; joysticks keep the base behaviour.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossCursorInputAttack : BossCursorInput
	{
		public bool primaryAttackMove = false;
		public bool secondaryAttackMove = false;

		/// <summary>
		/// Joysticks. FPS mouse deltas are ignored if joystick has future inputs.
		/// </summary>
		protected override void _CheckForAxisInputs()
		{
			switch(_playerController.type)
			{
			case Rewired.ControllerType.Mouse:
			case Rewired.ControllerType.Keyboard:
				{
					_inputAxis.x = _player.GetAxis(altControllerAxisX);
					_inputAxis.y = _player.GetAxis(altControllerAxisY);

					// Below the dead zone the mouse-delta path runs instead and no attack flag is
					// set; key input here is not sensitivity-scaled.
					if (_inputAxis.magnitude < deadZone)
					{
						_CheckForMouseInputs();
						return;
					}

					if (primaryAttackMove)
					{
						_cursor.AttachedController.PrimaryAttack = true;
					}

					if (secondaryAttackMove)
					{
						_cursor.AttachedController.SecondaryAttack = true;
					}

					if (cursorMoveCurves)
					{
						cursorMoveCurves.GetAxis(_inputAxis.x, _inputAxis.y, out _xAxis, out _yAxis);
					}

				}
				break;
			default:
				{
					base._CheckForAxisInputs();
				}
				break;
			}
		}
	}
}
