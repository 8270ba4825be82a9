/*
 * After the base master start, sets the turret's damage receiver team to overrideTeamId, which
 * defaults to -1.
 */
using UnityEngine;

namespace TalviNix
{
    public class DeployableTurretActor : TurretMinion
    {
        public int overrideTeamId = -1;

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            DmgReceiver.TeamId = overrideTeamId;
        }
    }
}
