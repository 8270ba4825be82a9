/*
 * Adds the Attack animator trigger and the attack sound to the base minion geometry's phase 1
 * attack.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressBruteGeometry : MinionGeometry
    {
        public override void Attack(int phase)
        {
            base.Attack(phase);
            
            switch (phase)
            {
                case 1:
                    minionAnimator.SetTrigger("Attack");
                    
                    // The sound plays only when both the source and the sound set are assigned.
                    if (attackSoundsSource && attackSounds)
                    {
                        attackSounds.Play(ref attackSoundsSource, attackSoundsOneShot);
                    }
                    break;
            }
        }
    }
}
