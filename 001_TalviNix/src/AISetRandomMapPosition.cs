using UnityEngine;

namespace TalviNix
{
	public class AISetRandomMapPosition : AIAction
	{
		public AIVector3Property OutputPosition;
		[Header("Settings")]
		public bool relativeToAgent;
		public Vector2 horizontalExtents;
		public Vector2 verticalExtents;
		public LayerMask mapBoundaryMask;
		public float boundaryCheckHeight = 2f;
		public float mapBorderAdjustment = 5f;

		private Vector3 _pos = Vector3.zero;
		private Vector3 _origin = Vector3.zero;

		/// <summary>
		/// Picks a random point inside the extents and pulls it back in front of any map boundary
		/// found along the way.
		/// </summary>
		public override void Execute()
		{
			base.Execute();

			// Exit if no agent or property
			if(_agent == null || OutputPosition == null)
				return;

			// Pick a random position on XZ plane
			_origin = Vector3.zero;
			_pos.x = Random.Range(horizontalExtents.x, horizontalExtents.y);
			_pos.y = 0;
			_pos.z = Random.Range(verticalExtents.x, verticalExtents.y);

			if(relativeToAgent)
			{
				// The point is rotated by the agent's facing, so the extents are in the agent's
				// local frame.
				_origin = _agent.transform.position.WithY(0);
				_pos = _agent.transform.rotation * _pos + _origin;
			}

			// If boundary mask defined, limit position to boundary
			RaycastHit hit;
			// The ray starts raised above the origin and points toward the point, reaching only as
			// far as the point; a hit moves the point back to the boundary less the border margin.
			if(mapBoundaryMask != 0 && Physics.Raycast(_origin + Vector3.up * boundaryCheckHeight, _pos - _origin, out hit, (_pos - _origin).magnitude, mapBoundaryMask))
			{
				// A margin larger than the hit distance flips the point behind the origin.
				_pos = _origin + (_pos - _origin).normalized * (hit.distance - mapBorderAdjustment);
			}

			// Debug
			Debug.DrawLine(_pos, _pos + Vector3.up * 5f, Color.green, 1f);

			// Output position
			OutputPosition.Value = _pos;
		}
	}
}
