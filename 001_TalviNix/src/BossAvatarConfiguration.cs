/*
 * Boss avatar configuration adding a controller addon, a hazard activator, two gadgets, an
 * upgraded geometry, win and lose cutscene geometries in plain and upgraded forms, and a lobby
 * animator controller to the base avatar fields.
 */
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "BossAvatar", menuName = "TalviNix/Config/Boss/BossAvatar")]
    public class BossAvatarConfiguration : AvatarConfiguration
    {
        /// <summary>
        /// Extra character controller scripts that change the behaviour of the controller
        /// </summary>
        public GameObject controllerAddon;

        [Header("Hazard Activator")]
        public GameObject hazardActivator;

        [Header("Primary Gadget")]
        public GameObject primaryGadget;

        [Header("Secondary Gadget")]
        public GameObject secondaryGadget;

        [Header("Upgrade")]
        public GameObject upgradedGeometry;

        [Header("Cutscene")]
        public GameObject geoCutsceneWin;
        public GameObject geoCutsceneWinUpgraded;
        public GameObject geoCutsceneLose;
        public GameObject geoCutsceneLoseUpgraded;

        [Header("Lobby")]
        public RuntimeAnimatorController lobbyController;

        #region API
        /// <summary>
        /// Defers straight to the base, which returns geometryPrefab whatever the type or
        /// customization; upgradedGeometry is not chosen here.
        /// </summary>
        public override GameObject GetAlternateGeometry(int type = 0, CustomizationConfig customizationConfig = null)
        {
            return base.GetAlternateGeometry(type, customizationConfig);
        }
        #endregion        
    }
}
