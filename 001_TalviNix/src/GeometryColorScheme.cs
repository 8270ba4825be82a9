/*
 * Applies an avatar color scheme element through the linked customization helper, clearing the
 * current look first. Nothing happens if the helper, the element or the element's material is
 * missing.
 */
using UnityEngine;
using UnityEngine.Rendering;
using TalviNix.Progression;

namespace TalviNix
{
	public class GeometryColorScheme :  MonoBehaviour
	{
        public Progression.GeometryCustomizationHelper customizationHelper;
        public void ApplyColorScheme(AvatarColorScheme.Element scheme)
        {
            if (customizationHelper == null || scheme == null || scheme.material == null)
            {
                return;
            }
            customizationHelper.ClearLook();
            customizationHelper.ApplySpecialColorScheme(scheme);
        }
   }
}
