/*
 * Decides which monster populations each registered spawner gets, and when. Spawners register
 * themselves. When the match enters PLAY, the world rules fill the category spawners once, the
 * dynamic rules are initialized and the player-tagged spawner spawns. From then on Update lets the
 * dynamic rules add populations to the player spawner until ClearAndResetPopulations stops
 * processing. Changing CurrentTier tells every spawner to update its tier.
 */
using System.Collections.Generic;
using UnityEngine;
using TalviNix;

namespace TalviNix
{
    public class MonsterDirector : MonoBehaviour
    {
        /// <summary>
        /// Points at the director whose Awake ran most recently.
        /// </summary>
        public static MonsterDirector Instance
        {
            get; private set;
        }

        public string playerTag = "Player";
        /// <summary>
        /// Once the player spawner reports this many minions or more, Update adds no dynamic
        /// populations.
        /// </summary>
        public int maxDynamicMonsterCount = 10;
        public int CurrentTier
        {
            get
            {
                return _tier;
            }
            set
            {
                // A new tier is taken only when it differs from the current one and is below
                // monsterTable.maxTiers; other values are dropped and no spawner is told. Example:
                // with maxTiers 3, setting 3 leaves the tier unchanged.
                if (_tier != value)
                {
                    if (value < monsterTable.maxTiers)
                    {
                        _tier = value;
                        _UpdatePopulations();
                    }
                }
            }
        }

        public MonsterTable monsterTable;
        public MonsterWorldSpawnRule[] worldSpawnRules;
        public MonsterDynamicSpawnRule[] dynamicSpawnRules;

        /// <summary>
        /// Maps each category to the spawners that list it, filled by RegisterSpawner; the player
        /// spawner is never indexed here.
        /// </summary>
        Dictionary<MonsterCategory, List<PopulationSpawner>>    _spawnerCategories;
        /// <summary>
        /// Maps each spawner to the categories it may still receive after a world rule first used
        /// it; cleared by ClearAndResetPopulations.
        /// </summary>
        Dictionary<PopulationSpawner, List<MonsterCategory>>    _allowedSpawnerCategories;
        List<PopulationSpawner> _spawners;
        PopulationSpawner       _playerSpawner;
        int _tier;
        /// <summary>
        /// True only between _ActivateRules on PLAY and ClearAndResetPopulations; gates the dynamic
        /// rules in Update.
        /// </summary>
        bool    _processRules;

        void Awake()
        {
            Instance = this;
            _spawnerCategories = new Dictionary<MonsterCategory, List<PopulationSpawner>>();
            _allowedSpawnerCategories = new Dictionary<PopulationSpawner, List<MonsterCategory>>();
            _spawners = new List<PopulationSpawner>();
            _tier = 0;

            // Orders world rules by category level, highest first, so higher-level rules claim
            // spawners and set their companion restrictions before lower-level rules run.
            System.Array.Sort(worldSpawnRules, (a, b) => { return -a.category.level.CompareTo(b.category.level); });
        }

        void Start()
        {
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
            }

            if (SceneGrid.Instance)
            {
                SceneGrid.Instance.RegisterLocalizeCallback(playerTag, _LocalizeEvent);
            }

            // Nothing is processed until the match reaches PLAY.
            _processRules = false;
        }

        void Update()
        {
            if (!_processRules)
                return;

            if (_playerSpawner == null)
                return;

            if (_playerSpawner.GetMinionCount() >= maxDynamicMonsterCount)
                return;

            // process dynamic rules
            if (dynamicSpawnRules != null)
            {
                for (int i = 0; i < dynamicSpawnRules.Length; ++i)
                {
                    MonsterDynamicSpawnRule rule = dynamicSpawnRules[i];
                    if (rule.Evaluate())
                    {
                        MonsterTable.Category category = monsterTable.GetCategory(rule.category);
                        // Integer Random.Range excludes its upper bound, hence the +1: min 1 and
                        // max 3 give 1, 2 or 3 monsters.
                        int count = Random.Range(rule.minPopulations, rule.maxPopulations + 1);

                        List<MonsterConfiguration> monsters = category.GetRandomMonsters(count, _tier);
                        for (int j = 0; j < monsters.Count; ++j)
                        {
                            MonsterConfiguration config = monsters[j];
                            // Dynamic populations go to the player spawner with no respawn delay
                            // and a 2-second spawn interval, carrying the rule's loot table
                            // override.
                            MonsterPopulation newPopulation = new MonsterPopulation()
                            {
                                config = config,
                                respawnDelay = 0f,
                                spawnInterval = 2f,
                                lootTableOverride = rule.lootTableOverride
                            };
                            _playerSpawner.AddPopulation(newPopulation);
                        }
                    }
                }
            }
        }

        // Public Interface
        public Color GetTierColor(int tier)
        {
            return monsterTable.GetColor(tier);
        }

        public void RegisterSpawner(PopulationSpawner spawner)
        {
            _spawners.Add(spawner);

            // A player-tagged spawner replaces any earlier one as the target of dynamic rules and
            // is left out of the category index. It stays in _spawners, so tier updates and resets
            // still reach it.
            if (spawner.CompareTag(playerTag))
            {
                _playerSpawner = spawner;
                return;
            }

            for (int i = 0; i < spawner.categories.Length; ++i)
            {
                List<PopulationSpawner> spawners = null;
                if (!_spawnerCategories.TryGetValue(spawner.categories[i], out spawners))
                {
                    spawners = new List<PopulationSpawner>();
                    _spawnerCategories[spawner.categories[i]] = spawners;
                }

                spawners.Add(spawner);
            }
        }

        /// <summary>
        /// Mirrors RegisterSpawner; unregistering the player spawner stops dynamic spawning,
        /// because Update needs it.
        /// </summary>
        public void UnregisterSpawner(PopulationSpawner spawner)
        {
            _spawners.Remove(spawner);

            if (spawner == _playerSpawner)
            {
                _playerSpawner = null;
                return;
            }

            for (int i = 0; i < spawner.categories.Length; ++i)
            {
                List<PopulationSpawner> spawners = null;
                if (_spawnerCategories.TryGetValue(spawner.categories[i], out spawners))
                {
                    spawners.Remove(spawner);
                }
            }
        }

        /// <summary>
        /// Gives one spawner a single population: a random monster from one of its categories,
        /// picked at random, with no respawn delay or spawn interval.
        /// </summary>
        public void CreatePopulations(PopulationSpawner spawner)
        {
            int categoryIndex = Random.Range(0, spawner.categories.Length);
            MonsterCategory spawnCategory = spawner.categories[categoryIndex];
            MonsterConfiguration config = monsterTable.GetCategory(spawnCategory).GetRandomMonster();

            MonsterPopulation pop = new MonsterPopulation()
            {
                config = config,
                respawnDelay = 0f,
                spawnInterval = 0f
            };

            spawner.AddPopulation(pop);
        }

        public void CreatePopulations()
        {
            for (int i = 0; i < worldSpawnRules.Length; ++i)
            {
                MonsterWorldSpawnRule rule = worldSpawnRules[i];
                List<PopulationSpawner> availableSpawners = _GetAllowedSpawners(rule.category);
                // Null means no registered spawner lists this category, so the rule is skipped.
                if (availableSpawners == null)
                    continue;

                MonsterTable.Category category = monsterTable.GetCategory(rule.category);

                int count = availableSpawners.Count;

                // With a nonzero cap, a random subset of up to maxSpawnerCount spawners is used
                // and spawnProbability is not consulted. With zero, every allowed spawner gets a
                // probability roll.
                if (rule.maxSpawnerCount != 0)
                {
                    count = System.Math.Min(rule.maxSpawnerCount, count);
                    availableSpawners.Shuffle();
                }

                for (int j = 0; j < count; ++j)
                {
                    // The integer roll is 0 to 99, and a spawner is skipped when the roll exceeds
                    // the probability, so spawnProbability 30 passes 31 of 100 rolls.
                    if (rule.maxSpawnerCount == 0 && Random.Range(0, 100) > rule.spawnProbability)
                        continue;

                    // register dependent categories
                    _SetAllowedCategories(availableSpawners[j], rule);

                    int populationCount = Random.Range(rule.minPopulations, rule.maxPopulations + 1);

                    List<MonsterConfiguration> monsters = category.GetRandomMonsters(populationCount, _tier);
                    for (int k = 0; k < monsters.Count; ++k)
                    {
                        MonsterConfiguration config = monsters[k];

                        MonsterPopulation newPopulation = new MonsterPopulation()
                        {
                            config = config,
                            spawnInterval = 0.5f
                        };

                        availableSpawners[j].AddPopulation(newPopulation);
                    }
                }
            }
        }

        public void ClearAndResetPopulations()
        {
            // Clearing the companion restrictions lets the next CreatePopulations treat every
            // spawner as unclaimed.
            _allowedSpawnerCategories.Clear();

            // terminate availability of all spawners.
            for (int i = 0; i < _spawners.Count; ++i)
            {
                _spawners[i].Stop(true);
                _spawners[i].RemoveAllPopulations(false);
            }

            // Also halts the dynamic rules until the next PLAY state.
            _processRules = false;
        }

        // Internal
        public void _UpdatePopulations()
        {
            for (int i = 0; i < _spawners.Count; ++i)
            {
                _spawners[i].UpdateTier();
            }
        }

        /// <summary>
        /// Each dynamic rule is initialized before Update may evaluate it.
        /// </summary>
        void _ActivateRules()
        {
            for (int i = 0; i < dynamicSpawnRules.Length; ++i)
            {
                dynamicSpawnRules[i].Initialize();
            }

            _processRules = true;
        }

        /// <summary>
        /// Returns the spawners of a category that may still take it: those no rule has claimed
        /// yet, plus those whose companion list contains it. Example: a spawner claimed by a rule
        /// with companions [X] is offered to a later rule for X but not to one for Y. Returns null
        /// when no spawner lists the category.
        /// </summary>
        List<PopulationSpawner> _GetAllowedSpawners(MonsterCategory category)
        {
            List<PopulationSpawner> spawners = null;
            if (_spawnerCategories.TryGetValue(category, out spawners))
            {
                List<PopulationSpawner> results = new List<PopulationSpawner>();
                for (int j = 0; j < spawners.Count; ++j)
                {
                    List<MonsterCategory> allowedCategories = null;
                    _allowedSpawnerCategories.TryGetValue(spawners[j], out allowedCategories);

                    bool alreadyAdded = true;
                    if (allowedCategories != null)
                    {
                        if (allowedCategories.Find(c => c == category) == null)
                            alreadyAdded = false;
                    }

                    if(alreadyAdded)
                        results.Add(spawners[j]);
                }

                return results;
            }

            return null;
        }

        /// <summary>
        /// Only the first rule to use a spawner sets its allowed list, to that rule's companion
        /// categories. With no companions the list is empty, and no later world rule can use the
        /// spawner.
        /// </summary>
        void _SetAllowedCategories(PopulationSpawner spawner, MonsterWorldSpawnRule rule)
        {
            List<MonsterCategory> allowedCategories = null;
            if (!_allowedSpawnerCategories.TryGetValue(spawner, out allowedCategories))
            {
                allowedCategories = new List<MonsterCategory>();

                if (rule.companionCategories != null && rule.companionCategories.Length > 0)
                {
                    allowedCategories.AddRange(rule.companionCategories);
                }

                _allowedSpawnerCategories[spawner] = allowedCategories;
            }
        }

        /// <summary>
        /// Only PLAY is handled: world populations are created, then the dynamic rules are
        /// initialized and enabled, then the player spawner, if any, spawns.
        /// </summary>
        void _OnMatchStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:
                    {
                        CreatePopulations();
                        _ActivateRules();
                        
                        if (_playerSpawner != null)
                        {
                            _playerSpawner.Spawn();
                        }
                    }
                    break;
            }
        }

        void _LocalizeEvent(GameObject obj, Cell c)
        {
        }
    }
}
