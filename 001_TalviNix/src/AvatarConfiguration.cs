using TalviNix.Assets;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Base avatar setup shared by bosses and heroes, holding prefabs and asset groups.
    /// </summary>
    public class AvatarConfiguration : ScriptableObject
    {
        public int avatarType;

        /// <summary>
        /// These are the prefabs placed over the general Character Controller from Common/Units
        /// </summary>
        public GameObject avatarPrefab;

        //customizable geometry
        public GameObject geometryPrefab;

        //avatar sounds - contains footsteps info too
        public GameObject geometrySounds;

        public GameObject playerCollision;

        /// <summary>
        /// Weapon prefab and the list of AI agent prefabs for this avatar.
        /// </summary>
        public GameObject weapon;
        public PrefabsList aiAgents;

        /// <summary>
        /// Targeting Cursor
        /// </summary>
        public GameObject cursor;

        /// <summary>
        /// HUD shown in first person modes
        /// </summary>
        public GameObject hudPrefab;

        /// <summary>
        /// HUD shown in third person modes
        /// </summary>
        public GameObject hudPrefabThirdPerson;
        
        /// <summary>
        /// Extra behaviour prefabs added to the avatar.
        /// </summary>
        public GameObject[] avatarBehaviours;

        /// <summary>
        /// Group of avatar assets that can be requested alltogether from AddressablesManager
        /// </summary>
        public AssetManifestSection manifests;

        #region API

        /// <summary>
        /// Returns alternate geo for a specific type
        /// </summary>
        public virtual GameObject GetAlternateGeometry(int type = 0, CustomizationConfig customizationConfig = null)
        {
            // The base version ignores type and customization and always gives the default
            // geometry.
            return geometryPrefab;
        }
        #endregion
    }
}
