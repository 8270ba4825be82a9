/*
 * Hero override asset with no fields beyond the base override's three prefabs.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroAvatarOverride", menuName = "TalviNix/Config/Hero/HeroAvatarOverride")]
    public class HeroAvatarConfigurationOverride : AvatarConfigurationOverride
    {

    }
}
