using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Overrides Avatar Configuration data
    /// </summary>
    public class AvatarConfigurationOverride : ScriptableObject
    {
        /// <summary>
        /// Fields replacing matching parts of an avatar configuration.
        /// </summary>
        public GameObject geometryPrefab;
        public GameObject aiAgent;
        public GameObject controller;
    }
}
