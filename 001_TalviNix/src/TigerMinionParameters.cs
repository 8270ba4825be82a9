/*
 * Asset settings for tiger minions, adding the multiplier applied to damage they take in the intro
 * mode when no boss player exists.
 */
using UnityEngine;

namespace TalviNix
{
    //----------------------------------------------------------------------------------------------
    [CreateAssetMenu(fileName = "TigerMinionParameters", menuName = "TalviNix/Config/Minions/TigerMinionParameters")]
    public class TigerMinionParameters : MeleeMinionParameters
    {
        public float minionDamageTakenMultiplier = 4;
    }
}
