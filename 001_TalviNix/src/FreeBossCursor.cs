using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Boss cursor that roams the ground on its own: each frame it steps by the scaled input axes,
	/// or, when something set a DesiredPosition, moves toward that point at maxSpeed. It moves only
	/// while the match plays, and the wobble is added on top.
	/// </summary>
	public class FreeBossCursor : BossCursor
	{
		[Header("Free Movement")]
		public Collider cursorCollider;
		/// <summary>
		/// Units a second toward a desired position.
		/// </summary>
		public float maxSpeed = 30f;

		private Vector2 _appliedWobble;

		public override void Update()
		{
			base.Update();

			if (_controller == null || !_active)
				return;

			Vector3 position = _transform.position;
			// The previous frame's wobble is taken out so it does not add up.
			position.x -= _appliedWobble.x;
			position.z -= _appliedWobble.y;

			if (_desiredPositionSet)
			{
				position = Vector3.MoveTowards(position, _desiredPosition.WithY(position.y), maxSpeed * _speedMultiplier * Time.deltaTime);
				_desiredPositionSet = false;
			}
			else
			{
				position.x += _xAxis * _speedMultiplier;
				position.z += _zAxis * _speedMultiplier;
			}

			_appliedWobble = WobbleVector;
			position.x += _appliedWobble.x;
			position.z += _appliedWobble.y;
			_transform.position = position;
		}
	}
}
