/*
 * Lobby configuration for a boss avatar that picks one of four serialized geometry prefabs by
 * stage number, alongside a color scheme and a portrait sprite.
 */
using TalviNix.Progression;
using TalviNix.Utils;

using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "AvatarLobbyConfigurationBoss", menuName = "TalviNix/Config/AvatarLobbyConfigurationBoss")]
    public class AvatarLobbyConfigurationBoss : AvatarLobbyConfiguration
    {
        /// <summary>
        /// Enum values double as the stage numbers GetGeometry receives, so their order must match
        /// the prefab mapping there.
        /// </summary>
        public enum BossGeometryType
        {
            Lobby,
            Lobby_Upgraded,
            Lobby_Destroyed,
            Lobby_Destroyed_Upgraded
        }

        [Header("Geometry Lobby Prefabs")]
        [SerializeField] GameObject geometryPrefab;
        [SerializeField] GameObject geometryPrefabUpgraded;
        [SerializeField] GameObject geometryPrefabDestroyed;
        [SerializeField] GameObject geometryPrefabUpgradedDestroyed;

        [Header("Custom appearances")]
        public AvatarColorScheme aiColorScheme;

        [Header("Icons")]
        public Sprite portrait;       

        /// <summary>
        /// The stage int is cast to BossGeometryType, so 0 gives the lobby prefab, 1 the upgraded
        /// one, 2 the destroyed one and 3 the upgraded-destroyed one; any other number falls
        /// through to null, and config is not read.
        /// </summary>
        public override GameObject GetGeometry(int stage, CustomizationConfig config = null)
        {
            switch ((BossGeometryType)stage)
            {
                case BossGeometryType.Lobby:
                    return geometryPrefab;

                case BossGeometryType.Lobby_Upgraded:
                    return geometryPrefabUpgraded;

                case BossGeometryType.Lobby_Destroyed:
                    return geometryPrefabDestroyed;

                case BossGeometryType.Lobby_Destroyed_Upgraded:
                    return geometryPrefabUpgradedDestroyed;
            }
            return null;
        }

       

        GameObject _GetGeoFromCustomization(CustomizationElement cusElm, BossGeometryType type)
        {
            return (cusElm.customizer as Customizer_AlternateSkin).GetGeometry(cusElm, (int)type);
        }

        

    }
}
