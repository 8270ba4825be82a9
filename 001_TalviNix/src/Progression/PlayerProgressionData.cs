/*
 * Asset holding a player's saved progression: per-avatar customization configs for both factions,
 * selected avatar types and faction, campaign id, per-god favor and multiplayer totals. It also
 * provides a reset that returns selections to their defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TalviNix.Utils;

namespace TalviNix.Progression
{
    [CreateAssetMenu(fileName = "PlayerProgressionData", menuName = "TalviNix/Config/Progression/PlayerProgressionData")]
    public class PlayerProgressionData : ScriptableObject
    {
        public const Int32 c_version = 1;

        [HideInInspector]
        public Int32 version;

        [Header("Boss Current Configuration"), Space]
        public List<CurrentCustomizationConfig> bossConfigs;
        
        [Header("Viking Current Configuration")]
        public List<CurrentCustomizationConfig> vikingConfigs;
        public Int32 selectedVikAvatarType;
        public Int32 selectedBossAvatarType;

        public Int32 campaignId;
        
        [Header("Gods favor progress")]
        public List<GodProgress> godsFavor;

        [Header("Multiplayer")]
        public Int32 victories;
        public Int32 matchTimeUnits;

        public PlayerFaction selectedFaction = PlayerFaction.NONE;
        
        /// <summary>
        /// Lists start empty rather than null, so callers can add to them right away.
        /// </summary>
        public PlayerProgressionData()
        {
            vikingConfigs = new List<CurrentCustomizationConfig>();
            bossConfigs = new List<CurrentCustomizationConfig>();
            godsFavor = new List<GodProgress>();
        }

        /// <summary>
        /// Victories, matchTimeUnits and version are left as they are; only the configs, favor,
        /// selections and campaign are reset.
        /// </summary>
        public void ClearAll()
        {
            vikingConfigs = new List<CurrentCustomizationConfig>();
            bossConfigs = new List<CurrentCustomizationConfig>();
            godsFavor = new List<GodProgress>();
            selectedBossAvatarType = 0;
            selectedVikAvatarType = 0;
            selectedFaction = PlayerFaction.NONE;
            campaignId = 0;
        }
    }
}
