/*
 * World spawn rule data: a main monster category with companion categories, a spawn probability
 * defaulting to 100, a spawner cap, and min and max counts for populations and companions, each 1
 * by default.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenuAttribute(fileName = "MonsterWorldSpawnRule", menuName = "TalviNix/Config/Monsters/WorldSpawnRule")]
    public class MonsterWorldSpawnRule : ScriptableObject
    {
        public MonsterCategory category;
        public MonsterCategory[] companionCategories;

        //probability and maxActiveSpawnerCount
        public int spawnProbability = 100;
        public int maxSpawnerCount = 1;

        //populations
        public int minPopulations = 1;
        public int maxPopulations = 1;

        //companions
        public int minCompanions = 1;
        public int maxCompanions = 1;      
    }

}
