using UnityEngine;
using TalviNix.Progression;

namespace TalviNix.Utils
{
    /// <summary>
    /// Customizer of an alternate skin: the element's prefabs are whole replacement models, one
    /// for each geometry type of the avatar's lobby configuration, in the same order.
    /// </summary>
    [CreateAssetMenu(fileName = "Customizer_AlternateSkin", menuName = "TalviNix/Config/Customization/Customizers/AlternateSkin")]
    public class Customizer_AlternateSkin : Customizer
    {
        public override bool AffectsInstatiatedObject { get => true; }

        /// <summary>
        /// The replacement model for the geometry type; null when the skin has none for it.
        /// </summary>
        public GameObject GetGeometry(CustomizationElement element, int type)
        {
            if (element == null || element.prefabs == null || type < 0 || type >= element.prefabs.Count)
            {
                return null;
            }
            return element.prefabs[type];
        }
    }
}
