/*
 * Sets up a boss controller. When freezeRotations is on, it locks the rigidbody's rotation and
 * copies the two continuous-attack flags onto the controller.
 */
using Bolt;
using UnityEngine;

namespace TalviNix
{
  public class BossControllerAddon_Dice : BossControllerAddon
  {
    public bool freezeRotations = true;
    public bool continuousPrimaryAttack = true;
    public bool continuousSecondaryAttack = true;

    public override void Setup(BossController controller)
    {
      base.Setup(controller);

      if (freezeRotations)
      {
        controller.MyRigidbody.freezeRotation = true;

        // The attack flags are copied only inside the freezeRotations branch. With that flag off,
        // the controller keeps its own values.
        controller.continuousPrimaryAttack = continuousPrimaryAttack;
        controller.continuousSecondaryAttack = continuousSecondaryAttack;
      }
    }
  }
}
