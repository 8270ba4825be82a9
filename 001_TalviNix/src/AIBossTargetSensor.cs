/*
 * Turns a target object into positional facts for the boss. These are its position, its horizontal
 * distances from the cursor and from the boss, and whether it lies within a cone in front of the
 * boss. Each output is written only if its property is assigned.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIBossTargetSensor : AISensor
	{
		[Header("Input Properties")]
		public AIObjectProperty TargetViking;

		[Header("Output Properties")]
	    public AIVector3Property TargetPosition;
	    public AIFloatProperty CursorToTargetDistance;
	    public AIFloatProperty BossToTargetDistance;
	    public AIBoolProperty TargetInFront;

	    [Header("Settings")]
	    public float frontAngleTreshold = 45.0f;

	    private BossAvatarState _avatarState;
		private BossController _controller;
		private BossCursor _cursor;
		private Vector3 _targetPos;
		private Vector3 _delta;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController>();
				_cursor = _controller.Cursor;
				_avatarState = _controller.AvatarState as BossAvatarState;
		    }
		}

		public override void Evaluate()
		{
			base.Evaluate();

			if (Agent == null || _avatarState == null)
			{
				return;
			}

            // Evaluate Target Position
		    if (TargetViking.Value)
		    {
		        _targetPos = TargetViking.Value.transform.position;
            }
            else
            {
                // With no target object the position falls back to the world origin, and every
                // output is computed against that point.
                _targetPos = Vector3.zero;
            }

			// Update any target object holders
			if (CursorToTargetDistance)
		    {
		        CursorToTargetDistance.Value = VectorMath.V3DeltaMagnitudeXZ(_targetPos, _cursor.GetPosition());
		    }

		    if (BossToTargetDistance)
		    {
		        BossToTargetDistance.Value = VectorMath.V3DeltaMagnitudeXZ(_avatarState.transform.position, _targetPos);
		    }

		    if (TargetInFront)
		    {
		        _delta = (_targetPos - _avatarState.transform.position).normalized;
		        // Vector3.Angle returns 0 to 180 degrees, so Abs leaves it unchanged, and the
		        // default of 45 gives a 90 degree cone. The angle is measured in 3D, so height
		        // difference also counts.
		        TargetInFront.Value = Mathf.Abs(Vector3.Angle(_avatarState.transform.forward, _delta)) < frontAngleTreshold;
            }

            if (TargetPosition)
            {
                TargetPosition.Value = _targetPos;
            }
		}
	}
}
