/*
 * Measures the horizontal distance from the boss avatar to a target position supplied by another
 * property. Initialize resolves the avatar state from the agent's owner. Evaluate writes the
 * distance only when both properties are assigned and the avatar state was found.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIBossTargetPositionSensor : AISensor
	{
		[Header("Input Properties")]
		public AIVector3Property TargetPosition;
			
		[Header("Output Properties")]
		public AIFloatProperty BossToTargetDistance;

		private BossAvatarState _avatarState;
        private BossController _controller;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController>();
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

            if (BossToTargetDistance && TargetPosition)
            {
                BossToTargetDistance.Value = VectorMath.V3DeltaMagnitudeXZ(_avatarState.transform.position, TargetPosition.Value);
            }
		}
	}
}
