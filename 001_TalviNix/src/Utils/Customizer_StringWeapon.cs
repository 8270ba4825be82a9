/*
 * A weapon customizer that adds a bow string after the base placer has spawned the weapon, when
 * the element has a third prefab. It instantiates that prefab under the first spawned object and
 * draws its LineRenderer between the stringUp and stringDown markers. It then registers the string
 * as BowString in the weapon's TransformsCollection, so later lookups can find it.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Utils
{
    [CreateAssetMenu(fileName = "Customizer_StringWeapon", menuName = "TalviNix/Config/Customization/Customizers/StringWeapon")]
    public class Customizer_StringWeapon : Customizer_WeaponPlacer
    {
        public const string c_stringRendererTransformName = "BowString";
        public const string c_stringUp = "stringUp";
        public const string c_stringDown = "stringDown";

        public override GameObject[] Initialise(TalviNix.Progression.GeometryCustomizationHelper geoHelper, int slotIdx, TalviNix.Progression.CustomizationElement customizationElement)
        {
            var weaponGeos = base.Initialise(geoHelper, slotIdx, customizationElement);

            // Index 2 holds the string prefab; the weapon placer reads index 1 as the projectile.
            if (customizationElement.prefabs.Count > 2)
            {
                var stringRend = GameObject.Instantiate(customizationElement.prefabs[2], weaponGeos[0].transform).GetComponent<LineRenderer>();
                var transforms = weaponGeos[0].GetComponentInChildren<TransformsCollection>();
                // The markers' world positions are converted into the string object's local space
                // to give the two endpoints.
                Vector3[] positions = new Vector3[] { stringRend.transform.InverseTransformPoint(transforms.GetTransform(c_stringUp).position), stringRend.transform.InverseTransformPoint(transforms.GetTransform(c_stringDown).position) };
                stringRend.positionCount = positions.Length;
                stringRend.SetPositions(positions);

                transforms.AddTransform(c_stringRendererTransformName, stringRend.transform);
            }

            return weaponGeos;
        }
    }

}
