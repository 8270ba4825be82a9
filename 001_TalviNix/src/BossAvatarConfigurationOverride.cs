/*
 * Boss override asset that adds an upgraded geometry prefab to the base override's three prefab
 * fields.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "BossAvatarOverride", menuName = "TalviNix/Config/Boss/BossAvatarOverride")]
    public class BossAvatarConfigurationOverride : AvatarConfigurationOverride
    {
        [Header("Upgrade")]
        public GameObject upgradedGeometry;
    }
}
