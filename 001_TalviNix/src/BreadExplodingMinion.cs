/*
 * Minion whose attack phase stays locked once it reaches 2, and which ignores phase changes once
 * its hit points have run out.
 */
using TalviNix.Parameters;
using Bolt;
using UnityEngine;

namespace TalviNix
{
    public class BreadExplodingMinion : Minion
    {

        public override int AttackPhase
        {
            get => base.AttackPhase;
            set
            {
                if (AttackPhase == 2)
                {
                    return;
                }

                if (HitPoints <= 0.0f) // Dead already exploded
                {
                    return;
                }

                base.AttackPhase = value;
            }
        }

    }
}
