/*
 * Base for melee minions whose slave startup only defers to the generic minion.
 */
using UnityEngine;

namespace TalviNix
{
    public class MeleeMinion : Minion
    {
        #region Virtual Methods

        public override void OnStartSlave()
        {
            base.OnStartSlave();
        }
        #endregion

    }
}
