/*
 * Sets up a boss controller. It copies the continuous-attack flags, then can lock the rigidbody's
 * position or rotation, or make it kinematic.
 */
using Bolt;
using UnityEngine;

namespace TalviNix
{
	public class BossControllerAddon_Fortress : BossControllerAddon
	{
		[Header("General")]
		public bool freezeRotation = true;
		public bool freezePosition = true;
		public bool isStatic;

		[Header("Input")]
		public bool continuousPrimaryAttack = true;
		public bool continuousSecondaryAttack = true;

		public override void Setup(BossController controller)
		{
			base.Setup(controller);

			controller.continuousPrimaryAttack = continuousPrimaryAttack;
			controller.continuousSecondaryAttack = continuousSecondaryAttack;
			if (freezePosition)
			{
				controller.freezePositionBeforeStart = false;
				// The |= adds the position freeze to any constraints already set instead of
				// replacing them, so the rotation freeze below combines with it.
				controller.MyRigidbody.constraints |= RigidbodyConstraints.FreezePosition;
			}

			if (freezeRotation)
			{
				controller.MyRigidbody.constraints |= RigidbodyConstraints.FreezeRotation;
			}

			if (isStatic)
			{
				controller.MyRigidbody.isKinematic = true;
			}
		}
	}
}
