/*
 * Achievement asset for a polarized award, which has a separate high-values outcome and low-values
 * outcome. The highAward flag picks which outcome's title is watched, while base Setup supplies
 * the faction.
 */
using TalviNix.StatsAndAwards;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "PolarizedAwardAchievement",
        menuName = "TalviNix/Config/Achievements/PolarizedAwardAchievement")]
    public class PolarizedAwardAchievement : AwardAchievement
    {
        public bool highAward;

        public override void Setup()
        {
            base.Setup();

            if (highAward)
            {
                // The award must be a PlayerAwardPolarized: otherwise the as-cast yields null and
                // reading the title throws.
                Title = (award as PlayerAwardPolarized).highValuesAward.title;
            }
            else
            {
                Title = (award as PlayerAwardPolarized).lowValuesAward.title;
            }
        }
    }
}
