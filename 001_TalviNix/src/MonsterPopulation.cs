/*
 * Serializable record for one monster population: its configuration, tier, spawn and respawn
 * timings, and an optional loot table override. Numeric fields start at -1 and references at null.
 */
using TalviNix.Inventory;
using System;
using UnityEngine;

namespace TalviNix
{
    [Serializable]
    public class MonsterPopulation
    {
        public MonsterConfiguration config;
        public int tier;
        public float spawnInterval;
        public float respawnDelay;
        public ItemDispatchTable lootTableOverride;

        public MonsterPopulation()
        {
            config = null;
            lootTableOverride = null;
            tier = -1;
            spawnInterval = -1;
            respawnDelay = -1;
        }
    }
}
