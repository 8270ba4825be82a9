using UnityEngine;

namespace TalviNix.Progression
{
    /// <summary> Holds a material to override the model's look with </summary>
    public class ColorSchemeContainer : MonoBehaviour
    {
        /// <summary>
        /// Material used in place of the model's base materials.
        /// </summary>
        public Material overrideMaterial;
    }
}
