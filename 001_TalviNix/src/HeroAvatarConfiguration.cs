/*
 * Hero avatar configuration that adds an ability item, a list of selectable gadget prefabs and
 * alternate geometries keyed by element id. GetGadget searches the gadget prefabs for a Gadget
 * component with a given id, and GetAlternateGeometry picks a geometry by customization element
 * id, falling back to the base geometryPrefab.
 */
using TalviNix.Progression;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "HeroAvatar", menuName = "TalviNix/Config/Hero/HeroAvatar")]
    public class HeroAvatarConfiguration : AvatarConfiguration
    {
        [Header("Ability Item")]
        public GameObject abilityItem;

        [Header("Selectable Gadgets")]
        public List<GameObject> selectableGadgets;

        [Header("Alternate Geometry")]
        [Space]
        public AlternateGeometry[] alternateGeometries;

        [System.Serializable]
        public struct AlternateGeometry
        {
            public int elementId;
            public GameObject alternateGeo;
        }

        private Dictionary<int, GameObject> _heroAlternateGeo;
        

        #region API

        /// <summary>
        /// Returns one of the gadgets defined in selectableGadgets array
        /// </summary>
        public AvatarItem GetGadget(int id)
        {
            if (selectableGadgets.Count == 0)
            {
                return null;
            }

            // Prefabs with no Gadget component are skipped, and the first prefab whose gadgetId
            // matches is returned as its component, not as an instance.
            for (int i = 0; i < selectableGadgets.Count; ++i)
            {
                Gadget g = selectableGadgets[i].GetComponent<Gadget>();
                if (g && g.gadgetId == id)
                {
                    return g;
                }
            }
            return null;
        }

        public override GameObject GetAlternateGeometry(int type = 0, CustomizationConfig customizationConfig = null)
        {
            GameObject go;
            // The lookup is built on the first call and reused, so later edits to
            // alternateGeometries are not seen; element ids must be unique because Dictionary.Add
            // throws on a duplicate key.
            if (_heroAlternateGeo == null)
            {
                _heroAlternateGeo = new Dictionary<int, GameObject>();
                if(alternateGeometries != null)
                {
                    for(int i = alternateGeometries.Length-1; i >= 0;--i)
                    {
                        _heroAlternateGeo.Add(alternateGeometries[i].elementId, alternateGeometries[i].alternateGeo);
                    }
                }
            }

            if(customizationConfig == null)
            {
                return base.GetAlternateGeometry(type, customizationConfig);
            }

            // Last id first, so the latest element in the config with an alternate geometry wins;
            // if none has one, geometryPrefab is returned.
            for(int i = customizationConfig.elementIds.Length-1; i >= 0;--i)
            {
                if(_heroAlternateGeo.TryGetValue(customizationConfig.elementIds[i], out go))
                {
                    return go;
                }
            }

            return base.GetAlternateGeometry(type, customizationConfig);
        }
        #endregion
    }
}
