/*
 * Builds and caches the cosmetic setup that a mimic couch shows on each avatar it plays.
 * GetCustomizationConfig looks up a per-faction cache keyed by avatar id. On a miss, _CreateCusCfg
 * rolls elements from that avatar's customization categories, using a Random seeded from the
 * player name and avatar id and limited by the server behaviour's spawn chance and item cap.
 */
using System;
using System.Collections.Generic;
using TalviNix.Inventory;
using TalviNix.Progression;

namespace TalviNix.Mimics
{
    public class MimicCustomizationData
    {
        /// <summary>
        /// Divisor applied to the name hash before it is multiplied by the avatar id to form the
        /// seed.
        /// </summary>
        public const int c_mimicCusExtraSeed = 42069;
        
        private Dictionary<int, CustomizationConfig> _heroCusConfigs;
        private Dictionary<int, CustomizationConfig> _bossCusConfigs;
        private ServerMimicBehavior _serverBehavior;
        
        public string PlayerName { get; protected set; }

        public MimicCustomizationData(string playerName, ServerMimicBehavior serverBehavior)
        {
            PlayerName = playerName;
            _serverBehavior = serverBehavior;
            _heroCusConfigs = new Dictionary<int, CustomizationConfig>();
            _bossCusConfigs = new Dictionary<int, CustomizationConfig>();
        }

        public CustomizationConfig GetCustomizationConfig(FactionAvatar factionAvatar)
        {
            return GetCustomizationConfig(factionAvatar.faction, factionAvatar.avatarId);
        }
        
        public CustomizationConfig GetCustomizationConfig(PlayerFaction faction, int avatarId)
        {
            Dictionary<int, CustomizationConfig> dicToUse = null;

            // Only BOSS and HERO have a cache; any other faction gets null and nothing is stored.
            switch (faction)
            {
                case PlayerFaction.BOSS:
                    dicToUse = _bossCusConfigs;
                    break;
                case PlayerFaction.HERO:
                    dicToUse = _heroCusConfigs;
                    break;
                default:
                    return null;
            }
            
            // A config is built once per faction and avatar, then reused on every later call.
            if (!dicToUse.TryGetValue(avatarId, out var cusConfig))
            {
                cusConfig = _CreateCusCfg(faction, avatarId);
                dicToUse.Add(avatarId, cusConfig);
            }
            
            return cusConfig;
        }

        CustomizationConfig _CreateCusCfg(PlayerFaction faction, int avatarId)
        {
            var cusCfg = new CustomizationConfig();
            List<int> newCusIds = new List<int>();
            // An avatar id of 0 makes the seed 0 for every name, so all such names roll alike.
            Random rand = new Random((PlayerName.GetHashCode() % c_mimicCusExtraSeed) * avatarId);
            var cusCategories = ProgressionManager.GetCustomizationCategories(faction, avatarId);
            float spawnChance = _serverBehavior.customizationSpawnChance;
            
            for (int i = 0; i < cusCategories.Count; i++)
            {
                // The cap counts only elements actually added, not categories rolled.
                if (newCusIds.Count >= _serverBehavior.maxNumberOfCustomizationItems)
                    break;
                
                if( rand.NextDouble() > spawnChance)
                    continue;
                
                if(cusCategories[i].elements.Count == 0)
                    continue;
                
                // The chance shrinks as soon as a category passes its roll, before its element is
                // checked, so an element rejected below still lowers later odds. With a chance of
                // 0.8 and a diminisher of 0.5, the next category needs a roll of at most 0.4.
                spawnChance *= _serverBehavior.customizationSpawnChanceDiminisher;
                var index = rand.Next(0, cusCategories[i].elements.Count);
                var cusData = ProgressionManager.GetCustomizationElementData(cusCategories[i].elements[index].ElementId);
                
                if (cusData == null)
                    continue;
                
                if (cusData.blueprintInfo == null)
                    continue;

                if (!cusData.blueprintInfo.canBeAquired)
                    continue;

                var result = cusData.blueprintInfo.result as CosmeticItemInfo;
                if (result != null)
                {
                    if (!result.canBeAcquired)
                        continue;
                }

                newCusIds.Add(cusData.element.ElementId);
            }

            cusCfg.elementIds = newCusIds.ToArray();
            return cusCfg;
        }
    }
}
