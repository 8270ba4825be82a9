/*
 * Fetches a customization config in Start and applies it to a GeometryCustomizationHelper. The
 * config is either the player's current one for a faction and avatar type, or a named entry from a
 * PlayerCustomizationConfig. It is applied immediately when selfActivate is set, or later through
 * ApplyOverridenConfig.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    /// <summary>
    /// Update customizatino after the fact, GeometryCustomizationEquiper should be used to apply the initial look
    /// </summary>
    public class GeometryCustomizationOverriderAddon : MonoBehaviour
    {
        [Header("References")]
        public GeometryCustomizationHelper customizationHelper;
        public PlayerCustomizationConfig playerCustomizationConfig;

        [Header("Parameters")]
        public String playerName;

        public Boolean selfActivate = true;
        public Int32 playerAvatarType = -1;
        [Header("Player Progression")]
        public Boolean getConfigFromPlayerData;
        public PlayerFaction playerPaction;

        CustomizationConfig _gatheredConfig;

        void Start()
        {
            // With getConfigFromPlayerData set, the asset reference and playerName are ignored.
            if (getConfigFromPlayerData)
            {
                _gatheredConfig = ProgressionManager.GetCurrentConfig(playerPaction, playerAvatarType);
            }
            else
            {
                if (playerCustomizationConfig == null)
                {
                    // Without a source asset nothing is gathered, so a later ApplyOverridenConfig
                    // only logs an error.
                    Debug.LogError("PlayerCustomizationConfig for GeometryCustomizationOverriderAddon is null: " + name);
                    return;
                }
                _gatheredConfig = playerCustomizationConfig.GetCustomizationConfig(playerName);
            }

            if (selfActivate)
            {
                ApplyOverridenConfig();
            }
        }

        public void ApplyOverridenConfig()
        {
            // Calls made before Start has gathered a config end here with an error and no change
            // to the model.
            if (_gatheredConfig == null)
            {
                Debug.LogError("CustomizationConfig for GeometryCustomizationOverriderAddon is null: " + name);
                return;
            }

            if (customizationHelper == null)
            {
                Debug.LogError("GeometryCustomizationHelper for GeometryCustomizationOverriderAddon is null: " + name);
                return;
            }

            customizationHelper.RefreshLook(_gatheredConfig);
        }
    }
}
