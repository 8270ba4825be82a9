/*
 * Turret geometry whose damage response just defers to the base geometry.
 */
using UnityEngine;

namespace TalviNix
{
    public class DeployableTurretGeometry : TurretMinionGeometry
    {
        public override void OnDamageReceived()
        {
            base.OnDamageReceived();
        }
    }
}
