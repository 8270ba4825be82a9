using System;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Boss cursor that points a direction out of the boss instead of marking a spot: the input
	/// axes (or a DesiredPosition) give DesiredDirection, and ActualDirection turns toward it,
	/// snapped to the boss's forward and right axes while snapToAxes is set. The cursor sits
	/// distance away along ActualDirection.
	/// </summary>
	public class DirectionalBossCursor : BossCursor
	{
		[Header("Direction")]
		public float distance = 5f;
		/// <summary>
		/// Degrees a second ActualDirection turns toward the desired one.
		/// </summary>
		public float turnSpeed = 720f;
		public bool snapToAxes = true;
		/// <summary>
		/// Hides the cursor's visual while no direction is being given.
		/// </summary>
		public bool fadeOutWhenInactive;
		public GameObject visual;

		public event Action<Vector3> OnActualDirectionUpdated;

		public Vector3 DesiredDirection { get; private set; } = Vector3.forward;
		public Vector3 ActualDirection { get; private set; } = Vector3.forward;

		public override void Update()
		{
			base.Update();

			if (_controller == null)
				return;

			Transform controller = _controller.transform;
			Vector3 input = new Vector3(_xAxis, 0f, _zAxis);
			if (_desiredPositionSet)
			{
				input = (_desiredPosition - controller.position).WithY(0f);
				_desiredPositionSet = false;
			}

			bool steering = input.sqrMagnitude > 0.000001f;
			if (steering)
				DesiredDirection = input.normalized;

			Vector3 target = snapToAxes ? _SnapToAxes(DesiredDirection, controller) : DesiredDirection;
			Vector3 actual = Vector3.RotateTowards(ActualDirection, target, turnSpeed * Mathf.Deg2Rad * Time.deltaTime, 0f);
			if (actual != ActualDirection)
			{
				ActualDirection = actual;
				OnActualDirectionUpdated?.Invoke(actual);
			}

			_transform.position = controller.position + ActualDirection * distance;

			if (fadeOutWhenInactive)
				Fade(steering);
		}

		/// <summary>
		/// Shows or hides the cursor's visual.
		/// </summary>
		public void Fade(bool visible)
		{
			if (visual)
				visual.SetActive(visible);
		}

		private static Vector3 _SnapToAxes(Vector3 direction, Transform axes)
		{
			Vector3 forward = axes.forward.WithY(0f).normalized;
			Vector3 right = axes.right.WithY(0f).normalized;
			float fwdDot = Vector3.Dot(direction, forward);
			float rightDot = Vector3.Dot(direction, right);
			return Mathf.Abs(fwdDot) > Mathf.Abs(rightDot) ? Mathf.Sign(fwdDot) * forward : Mathf.Sign(rightDot) * right;
		}
	}
}
