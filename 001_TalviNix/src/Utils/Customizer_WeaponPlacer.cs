/*
 * A prefab placer for weapons. When ovverideGeoProjectile is set and the element has at least two
 * prefabs, the second prefab becomes the CustomProjectile of the AvatarGeometry on the helper's
 * object. Placement then proceeds as in the base prefab placer.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Utils
{
    [CreateAssetMenu(fileName = "Customizer_WeaponPlacer", menuName = "TalviNix/Config/Customization/Customizers/WeaponPlacer")]
    public class Customizer_WeaponPlacer : Customizer_PrefabPlacer
    {
        public bool ovverideGeoProjectile = true;

        public override GameObject[] Initialise(TalviNix.Progression.GeometryCustomizationHelper geoHelper, int slotIdx, TalviNix.Progression.CustomizationElement customizationElement)
        {
            if (ovverideGeoProjectile && customizationElement.prefabs.Count > 1)
            {
                // Without an AvatarGeometry on the helper's object, the projectile is left
                // unchanged and placement still runs.
                var avatarGeo = geoHelper.GetComponent<AvatarGeometry>();
                if (avatarGeo != null)
                {
                    avatarGeo.CustomProjectile = customizationElement.prefabs[1];
                }
            }
            return base.Initialise(geoHelper, slotIdx, customizationElement);
        }
    }

}
