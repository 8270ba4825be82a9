/*
 * Lobby configuration for a hero avatar: GetGeometry first looks for an alternate-skin
 * customization in the given config and lets that element's customizer supply the geometry;
 * otherwise it maps the requested type to one of three serialized prefabs.
 */
using TalviNix.Progression;
using TalviNix.Utils;

using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "AvatarLobbyConfigurationHero", menuName = "TalviNix/Config/AvatarLobbyConfigurationHero")]
    public class AvatarLobbyConfigurationHero : AvatarLobbyConfiguration
    {
        public enum HeroGeometryType
        {
            Lobby,
            Lobby_Addon,
            Simple
        }
        
        [Header("GeometryPrefabs")]
        [SerializeField] GameObject geometryPrefabLobby;
        [SerializeField] GameObject geometryPrefabLobby_Addon;
        [SerializeField] GameObject geometryPrefabSimple;

        [Header("Icons")]
        public Sprite portrait;

        [Header("Custom appearances")]
        public AvatarColorScheme aiColorScheme;

        public override GameObject GetGeometry(int type, CustomizationConfig config = null)
        {
            if (config != null)
            {
                // Scanning from the last id back means the latest alternate-skin element in the
                // list wins; ids with no element data are skipped.
                for (int i = config.elementIds.Length - 1; i >= 0; i--)
                {
                    ProgressionManager.CustomizationElementData cusData = ProgressionManager.GetCustomizationElementData(config.elementIds[i]);
                    if (cusData != null && cusData.element.geometrySlotType == CustomizationSlotType.ALTERNATE_SKIN)
                    {
                        // Once an alternate skin is found its result is returned as it is, so the
                        // default prefabs are not used even if it gives null.
                        return _GetGeoFromCustomization(cusData.element, (HeroGeometryType)type);
                    }
                }
            }

            // Type 0 is Lobby, 1 Lobby_Addon and 2 Simple; other values return null.
            switch ((HeroGeometryType)type)
            {
                case HeroGeometryType.Lobby:
                    return geometryPrefabLobby;

                case HeroGeometryType.Lobby_Addon:
                    return geometryPrefabLobby_Addon;

                case HeroGeometryType.Simple:
                    return geometryPrefabSimple;
            }

            return null;
        }

      

        GameObject _GetGeoFromCustomization(CustomizationElement cusElm, HeroGeometryType type)
        {
            return (cusElm.customizer as Customizer_AlternateSkin).GetGeometry(cusElm, (int)type);
        }
    }
}
