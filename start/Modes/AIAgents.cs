using System.Collections.Generic;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The bots' AI (an avatar configuration's aiAgents, one prefab per AI level; the character manager puts the
    /// agent of the bot's level under its AI controller), made of the game's own AI components:
    /// - a viking: a sensor that makes an objective of each enemy player (AIPlayerObjectiveSensor with its
    ///   AIAddPlayerObjective) into the Enemies group, and one of each teammate into the Team group; the decisions
    ///   "SelectSelf" (its own objective: the closest of its team), "Respawn" (its own hit points are none: it asks to
    ///   respawn), "SelectTarget" (there are enemies: the closest becomes the Target), "Fight" (there is a target: its
    ///   position is read, the ring of waypoints around the
    ///   viking is scored by the distance to it, and the viking walks to one of the best), "Shoot" (every second or so,
    ///   with a target: a press of the attack toward it) and "Ability" (now and then, with a target: its ability);
    /// - the boss: the same enemies sensor and target selection, a target sensor (AIBossTargetSensor: the target's
    ///   position and distance), an aggro sensor (AIBossAggroSensor: the best living viking, and whether the target
    ///   lives), and the decisions "Retarget" (the target is dead: the best living viking becomes the Target), "Chase"
    ///   (its cursor follows the target, which the boss walks after), "Attack" (the target is near: primary attack),
    ///   "Smash" (now and then, near: secondary attack) and "Gadget" (now and then: primary gadget).
    /// A higher level reacts sooner (its decisions' cooldowns are shorter).
    /// </summary>
    public static class AIAgents
    {
        public const int Levels = 3;

        public static PrefabsList Viking(string name)
        {
            PrefabsList list = _List(name);
            for (int level = 1; level <= Levels; level++) list.prefabs[level - 1] = _Viking(name + "Agent" + level, level);
            return list;
        }

        public static PrefabsList Boss(string name)
        {
            PrefabsList list = _List(name);
            for (int level = 1; level <= Levels; level++) list.prefabs[level - 1] = _Boss(name + "Agent" + level, level);
            return list;
        }

        private static PrefabsList _List(string name)
        {
            var list = ScriptableObject.CreateInstance<PrefabsList>();
            list.name = name + "Agents";
            list.prefabs = new GameObject[Levels];
            return list;
        }

        private static GameObject _Viking(string name, int level)
        {
            GameObject root = SceneContent.Prefab(name, typeof(AIAgent));
            var agent = root.GetComponent<AIAgent>();
            var target = _Property<AIObjectiveProperty>(root, "Target");
            var targetPosition = _Property<AIVector3Property>(root, "TargetPosition");
            var self = _Property<AIObjectiveProperty>(root, "Self");
            agent.sensors = new List<AISensor>();
            AIObjectiveGroup enemies = _Players(root, agent, "Enemies", ObjectiveDesignation.Attack, TargetAffiliation.BossPlayer | TargetAffiliation.HeroPlayer, false);
            AIObjectiveGroup team = _Players(root, agent, "Team", ObjectiveDesignation.Location, TargetAffiliation.HeroPlayer, true);

            var waypoints = SceneContent.Child(root, "Waypoints", typeof(AIWaypointSet)).GetComponent<AIWaypointSet>();
            waypoints.waypoints = new AIWaypoint[8];
            for (int i = 0; i < waypoints.waypoints.Length; i++)
            {
                GameObject point = SceneContent.Child(waypoints.gameObject, "Waypoint" + i, typeof(AIWaypoint));
                float angle = i * Mathf.PI * 2f / waypoints.waypoints.Length;
                point.transform.localPosition = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 4f;
                waypoints.waypoints[i] = point.GetComponent<AIWaypoint>();
            }
            agent.waypointSet = waypoints;

            agent.decisions = new List<AIDecision>
            {
                // The viking's own objective is the closest of its team's (its own position).
                _Decision(root, "SelectSelf", 5f, go =>
                {
                    _Consideration<AIObjectiveCountConsideration>(go, c => { c.group = team; c.utilityCurve = _Step(1f); });
                    _Consideration<AIPropertyConsideration>(go, c => { c.property = new AIPropertyReference { name = "Self" }; c.utilityCurve = _Step(1f, true); });
                }, new System.Action<GameObject>[]
                {
                    go => _Action<AISelectObjective>(go, a => { a.sourceGroup = team; a.destination = self; a.method = AISelectObjective.Method.Closest; }),
                }),
                // Dead (its own hit points are none): it asks to come back.
                _Decision(root, "Respawn", 10f, go =>
                {
                    _Consideration<AIPropertyConsideration>(go, c => { c.property = new AIPropertyReference { name = "Self" }; c.utilityCurve = _Step(1f); });
                    _Consideration<AIDataConsideration>(go, c =>
                    {
                        var hp = go.AddComponent<AITargetHPData>();
                        hp.objective = new AIObjectivePropertyReference { name = "Self" };
                        c.data = hp;
                        c.rangeCurve = _Step(0.001f, true);
                    });
                }, new System.Action<GameObject>[]
                {
                    go => _Action<AIVikingRespawnAction>(go, a => a.executeOnce = true),
                }),
                _SelectTarget(root, enemies, target),
                _Decision(root, "Fight", 2f, _HasTarget, new System.Action<GameObject>[]
                {
                    go => _Action<AISetObjectPositionAction>(go, a => { a.source = target; a.position = targetPosition; }),
                    go => _Action<AIWaypointScoreDistanceToPosition>(go, a =>
                    {
                        a.target = targetPosition;
                        a.distanceScore = 1f;
                        // Best at 5 m from the target, less the farther (to 100 m), so a far target is walked to.
                        a.distanceToTarget = new RangeCurve { rangeMin = 0f, rangeMax = 100f, curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.05f, 1f), new Keyframe(1f, 0f)) };
                    }),
                    go => _Action<AIVikingMoveAction>(go, a => a.setDirection = false),
                }),
                _Cooldown(_Decision(root, "Shoot", 2.5f, _HasTarget, new System.Action<GameObject>[]
                {
                    go => _Action<AISetObjectPositionAction>(go, a => { a.source = target; a.position = targetPosition; }),
                    go => _Action<AIVikingAttackAction>(go, a => a.targetPosition = targetPosition),
                }), 1.2f / level),
                _Cooldown(_Decision(root, "Ability", 3f, _HasTarget, new System.Action<GameObject>[]
                {
                    go => _Action<AIVikingAbilityAction>(go, a => { }),
                }), 12f / level),
            };
            agent.reasoners = new List<AIReasoner>();
            return root;
        }

        private static GameObject _Boss(string name, int level)
        {
            GameObject root = SceneContent.Prefab(name, typeof(AIAgent));
            var agent = root.GetComponent<AIAgent>();
            var target = _Property<AIObjectiveProperty>(root, "Target");
            var targetPosition = _Property<AIVector3Property>(root, "TargetPosition");
            var distance = _Property<AIFloatProperty>(root, "BossToTargetDistance");
            distance.startValue = float.MaxValue;
            agent.sensors = new List<AISensor>();
            AIObjectiveGroup enemies = _Players(root, agent, "Enemies", ObjectiveDesignation.Attack, TargetAffiliation.HeroPlayer, false);

            var sensor = SceneContent.Child(root, "TargetSensor", typeof(AIBossTargetSensor)).GetComponent<AIBossTargetSensor>();
            sensor.TargetViking = target;
            sensor.TargetPosition = targetPosition;
            sensor.BossToTargetDistance = distance;
            agent.sensors.Add(sensor);

            // The aggro sensor scores the living vikings: the nearer the boss and its cursor, and the more damage per second,
            // the higher.
            var bestAggro = _Property<AIObjectProperty>(root, "BestAggro");
            var aggro = SceneContent.Child(root, "AggroSensor", typeof(AIBossAggroSensor)).GetComponent<AIBossAggroSensor>();
            aggro.currentTarget = target;
            aggro.bestAggro = bestAggro;
            aggro.aggroScoreDelta = _Property<AIFloatProperty>(root, "AggroScoreDelta");
            aggro.currentTargetAlive = _Property<AIBoolProperty>(root, "TargetAlive");
            aggro.distToBossCurve = aggro.distToCursorCurve = new RangeCurve { rangeMin = 0f, rangeMax = 30f, curve = AnimationCurve.Linear(0f, 1f, 1f, 0f) };
            aggro.dpsCurve = new RangeCurve { rangeMin = 0f, rangeMax = 50f, curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) };
            aggro.updateInterval = 0.5f;
            agent.sensors.Add(aggro);

            System.Action<GameObject> chase = go => _Action<AIBossMoveTarget>(go, a => { a.bossTargetPos = targetPosition; a.leadTarget = true; a.bossRangedProjectileSpeed = 20f; });
            System.Action<GameObject> near = go => _Consideration<AIFloatThresholdConsideration>(go, c => { c.property = distance; c.threshold = 6f; });
            agent.decisions = new List<AIDecision>
            {
                _SelectTarget(root, enemies, target),
                // The target is dead: the best living viking takes its place.
                _Decision(root, "Retarget", 6f, go =>
                {
                    _HasTarget(go);
                    _Consideration<AIPropertyConsideration>(go, c => { c.property = new AIPropertyReference { name = "TargetAlive" }; c.utilityCurve = _Step(1f, true); });
                    _Consideration<AIPropertyCompareConsideration>(go, c => { c.A = bestAggro; c.B = target; c.operation = AIPropertyCompareConsideration.Operation.NotEqual; });
                }, new System.Action<GameObject>[]
                {
                    go => _Action<AISetObjectAction>(go, a => { a.source = bestAggro; a.destination = target; }),
                }),
                _Decision(root, "Chase", 2f, _HasTarget, new[] { chase }),
                _Decision(root, "Attack", 3f, go => { _HasTarget(go); near(go); }, new[]
                {
                    chase,
                    go => _Action<AIBossPrimaryAttackAction>(go, a => { }),
                }),
                _Cooldown(_Decision(root, "Smash", 4f, go => { _HasTarget(go); near(go); }, new[]
                {
                    chase,
                    go => _Action<AIBossSecondaryAttackAction>(go, a => { }),
                }), 9f / level),
                _Cooldown(_Decision(root, "Gadget", 5f, _HasTarget, new System.Action<GameObject>[]
                {
                    go => _Action<AIBossPrimaryGadgetAction>(go, a => { }),
                }), 15f / level),
            };
            agent.reasoners = new List<AIReasoner>();
            return root;
        }

        /// <summary>
        /// A monster's agent, on the minion itself (the spawner initializes the agent it finds there): the enemies sensor
        /// and target selection, "Chase" (its one waypoint is put on the target, which the minion walks to) and "Attack"
        /// (the target within 2.5 m: the minion's attack 0 at it, which runs to its end).
        /// </summary>
        public static void Monster(Minion minion)
        {
            GameObject root = minion.gameObject;
            var agent = root.AddComponent<AIMonsterAgent>();
            agent.minion = minion;
            agent.initDelayTime = 0.5f;
            agent.waypointSet = SceneContent.Child(root, "Waypoints", typeof(AIWaypointSet)).GetComponent<AIWaypointSet>();
            var target = _Property<AIObjectiveProperty>(root, "Target");
            agent.sensors = new List<AISensor>();
            AIObjectiveGroup enemies = _Players(root, agent, "Enemies", ObjectiveDesignation.Attack, TargetAffiliation.HeroPlayer, false);
            agent.decisions = new List<AIDecision>
            {
                _SelectTarget(root, enemies, target),
                _Decision(root, "Chase", 2f, _HasTarget, new System.Action<GameObject>[]
                {
                    go => _Action<AISetObjectiveWaypoint>(go, a => a.property = target),
                    go => _Action<AIMonsterMoveAction>(go, a => { }),
                }),
                _Decision(root, "Attack", 3f, go =>
                {
                    _HasTarget(go);
                    _Consideration<AIDistanceConsideration>(go, c => { c.sourceName = c.targetName = ""; c.target = target; c.rangeCurve = _Step(2.5f, true); });
                }, new System.Action<GameObject>[]
                {
                    go => _Action<AIMonsterAttackAction>(go, a => a.target = target),
                }),
            };
            agent.reasoners = new List<AIReasoner>();
        }

        /// <summary>
        /// A sensor (one of the agent's) of the players of that affiliation on the other team (or on the agent's own
        /// team), and the group of that name their objectives go to.
        /// </summary>
        private static AIObjectiveGroup _Players(GameObject root, AIAgent agent, string name, ObjectiveDesignation designation, TargetAffiliation affiliation, bool sameTeam)
        {
            var group = SceneContent.Child(root, name, typeof(AIObjectiveGroup)).GetComponent<AIObjectiveGroup>();
            group.designation = designation;
            GameObject sensorObject = SceneContent.Child(root, name + "Sensor", typeof(AIPlayerObjectiveSensor), typeof(AIAddPlayerObjective));
            var sensor = sensorObject.GetComponent<AIPlayerObjectiveSensor>();
            sensor.targetAffiliation = affiliation;
            sensor.sameTeam = sameTeam;
            sensor.updateInterval = 0.5f;
            sensorObject.GetComponent<AIAddPlayerObjective>().designation = designation;
            agent.sensors.Add(sensor);
            return group;
        }

        /// <summary>While there are enemies and no target: the closest enemy becomes the target.</summary>
        private static AIDecision _SelectTarget(GameObject root, AIObjectiveGroup enemies, AIObjectiveProperty target)
            => _Decision(root, "SelectTarget", 1f,
                go => _Consideration<AIObjectiveCountConsideration>(go, c => { c.group = enemies; c.utilityCurve = _Step(1f); }),
                new System.Action<GameObject>[]
                {
                    go => _Action<AISelectObjective>(go, a => { a.sourceGroup = enemies; a.destination = target; a.method = AISelectObjective.Method.Closest; }),
                });

        private static void _HasTarget(GameObject decision)
            => _Consideration<AIPropertyConsideration>(decision, c => { c.property = new AIPropertyReference { name = "Target" }; c.utilityCurve = _Step(1f); });

        /// <summary>A decision whose score is its considerations' product times its weight, with its actions in order.</summary>
        private static AIDecision _Decision(GameObject root, string name, float weight, System.Action<GameObject> considerations, System.Action<GameObject>[] actions)
        {
            GameObject go = SceneContent.Child(root, name, typeof(AIDecision));
            var decision = go.GetComponent<AIDecision>();
            decision.evaluation = AIDecision.EvaluationType.Mul;
            decision.weightMultiplier = weight;
            decision.considerations = new List<AIConsideration>();
            considerations(go);
            decision.actions = new List<AIAction>();
            foreach (var add in actions) add(go);
            decision.actions.AddRange(go.GetComponentsInChildren<AIAction>(true));
            return decision;
        }

        /// <summary>After it has run, the decision waits between seconds and 1.5 times that.</summary>
        private static AIDecision _Cooldown(AIDecision decision, float seconds)
        {
            decision.cooldown = true;
            decision.minCooldown = seconds;
            decision.maxCooldown = seconds * 1.5f;
            return decision;
        }

        private static T _Property<T>(GameObject root, string name) where T : AIProperty
            => SceneContent.Child(root, name, typeof(T)).GetComponent<T>();

        private static void _Consideration<T>(GameObject decision, System.Action<T> setup) where T : Component, IConsideration
            => setup(SceneContent.Child(decision, typeof(T).Name, typeof(T)).GetComponent<T>());

        private static void _Action<T>(GameObject decision, System.Action<T> setup) where T : AIAction
            => setup(SceneContent.Child(decision, typeof(T).Name, typeof(T)).GetComponent<T>());

        /// <summary>0 below the value, 1 from it on (inverted: 1 below it, 0 from it on).</summary>
        private static RangeCurve _Step(float from, bool inverted = false)
            => new RangeCurve { rangeMin = 0f, rangeMax = from, curve = inverted
                ? new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.999f, 1f), new Keyframe(1f, 0f))
                : new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.999f, 0f), new Keyframe(1f, 1f)) };
    }
}
