/*
 * Drives the boss animator: StopWhirlwind fires a one-shot trigger, and every geometry change,
 * after the base handling, sets the upgraded bool to true, which nothing here resets.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGeometry_Plunger : BossGeometry
    {
        protected const string param_stopWhirlwind = "StopWhirlwind";
        protected const string param_isUpgraded = "IsUpgraded";
        
        public void StopWhirlwind()
        {
            animator.SetTrigger(param_stopWhirlwind);
        }
        
        public override void OnGeometryChanged(AvatarGeometry oldGeometry, bool silent = false)
        {
            base.OnGeometryChanged(oldGeometry, silent);
            animator.SetBool(param_isUpgraded, true);
        }
    }
}
