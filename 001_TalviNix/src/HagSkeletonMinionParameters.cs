using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Config for the hag skeleton minion
    /// </summary>
    [CreateAssetMenu(
        fileName = "HagSkeletonMinionParameters",
        menuName = "TalviNix/Config/Minions/HagSkeletonMinionParameters")]
    public class HagSkeletonMinionParameters : MeleeMinionParameters { }
}
