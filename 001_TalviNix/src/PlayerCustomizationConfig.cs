/*
 * An asset mapping player names to customization configs. Lookups scan from the end, so the last
 * matching entry wins, and they return null when nothing matches.
 */
using System;
using UnityEngine;
using PCR = TalviNix.Progression.CustomizationConfig;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "PlayerCustomizationConfig", menuName = "TalviNix/Config/Customization/PlayerCustomizationConfig")]
    public class PlayerCustomizationConfig : ScriptableObject
    {
        [Serializable]
        public struct PlayerCustomziationOverrideConfig
        {
            public string playerName;
            public PCR config;
        }

        public bool includeHumans = false;

        /// <summary>
        /// Names may repeat; with two entries for one name, the later one is returned.
        /// </summary>
        public PlayerCustomziationOverrideConfig[] playerCustomziations;

        public PCR GetCustomizationConfig(string playerName)
        {
            // Stored names must be non-null, because Equals is called on them.
            for (var i = playerCustomziations.Length - 1; i >= 0; --i)
            {
                if (playerCustomziations[i].playerName.Equals(playerName))
                {
                    return playerCustomziations[i].config;
                }
            }

            return null;
        }

        public PCR GetCustomizationConfig(IGameRoomPlayer player)
        {
            if (includeHumans && !player.IsBot())
            {
                return null;
            }
            // The match is on the player's description name, case-sensitive, in the same last-wins
            // order.
            for (var i = playerCustomziations.Length - 1; i >= 0; --i)
            {
                if (playerCustomziations[i].playerName.Equals(player.Description.name))
                {
                    return playerCustomziations[i].config;
                }
            }

            return null;
        }
    }
}
