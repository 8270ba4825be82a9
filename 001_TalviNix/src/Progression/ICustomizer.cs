/*
 * Declares a customizer that reports whether it touches base materials or instantiated objects,
 * and builds the objects for one slot.
 */
using UnityEngine;

namespace TalviNix.Progression
{
    public interface ICustomizer
    {
		bool AffectsBaseMaterials
		{
			get;
		}

		bool AffectsInstatiatedObject
		{
			get;
		}

		GameObject[] Initialise( GeometryCustomizationHelper geoHelper, int slotIdx, CustomizationElement customizationElement );
	}
}
