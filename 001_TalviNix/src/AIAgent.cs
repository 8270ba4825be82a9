/*
 * Drives one AI-controlled character through a per-frame utility loop. Each Update clears waypoint
 * scores, runs the sensors whose bias range contains the current bias threshold, evaluates
 * decisions and reasoners, and hands the highest scorer to an AIDecisionRunner. Initialize must
 * run first: it spawns modules that append decisions, reasoners and sensors, registers child
 * properties and wires the sensors. Decisions and reasoners are initialized, and the loop is
 * enabled, only once the match is in PLAY and Initialize has run. The loop halts on END or Stop,
 * and a static list of live agents allows lookup by room player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class AIAgent : MonoBehaviour, IAIContext
    {
        /// <summary>
        /// Seconds to wait before initializing decisions when the agent starts in a match already
        /// in PLAY, where no PLAY state-change event will arrive.
        /// </summary>
        public float initDelayTime = 7.0f;
        /// <summary>
        /// Radius around the agent within which AIWaypointGrid marks waypoints active.
        /// </summary>
        public float interestRadius = 20.0f;

        //Collections
        [HideInInspector] public List<AIDecision> decisions;
        [HideInInspector] public List<AIReasoner> reasoners;
        public List<AISensor> sensors;
        public AIWaypointSet waypointSet;

        //Global references
        [HideInInspector] public IPlayerCharacter playerCharacter;

        /// <summary>
        /// Set by AIDecision.AddBias and RemoveBias; makes the next Update recompute
        /// _currentBiasThreshold from all decisions.
        /// </summary>
        [HideInInspector] public bool decisionBiasingDirty;

        /// <summary>
        /// Child AIProperty components keyed by GameObject name, filled by Initialize and read by
        /// GetProperty; Dictionary.Add throws on a duplicate name.
        /// </summary>
        private Dictionary<string, AIProperty> _properties = new Dictionary<string, AIProperty>();

        //Internal
        private AIObjectiveBoard _objectivesBoard;
        protected Transform _transform;

        /// <summary>
        /// Behaviour configs activated so far. It is created lazily, and AIAgentModuleSpawner
        /// checks it before spawning when validateBehaviours is set.
        /// </summary>
        private HashSet<AIModuleBehaviourConfig> _moduleBehaviours;

        private AIDecisionRunner _decisionRunner;
        /// <summary>
        /// _running gates Update; _initialized records that Initialize has run and releases the
        /// waiting init coroutines.
        /// </summary>
        private bool _running;
        private bool _initialized;

        /// <summary>
        /// Highest bias among all decisions. Decisions whose bias is below it are skipped, and
        /// sensors run only when it falls inside their bias range.
        /// </summary>
        protected float _currentBiasThreshold;

        //Statics
        private static List<AIAgent> _agents;

        /// <summary>
        /// Returns the live agent whose character belongs to the given room player, or null when
        /// none matches or no agent has ever awoken.
        /// </summary>
        public static AIAgent Get(IGameRoomPlayer player)
        {
            if (_agents != null)
            {
                return _agents.Find((AIAgent a) => a.playerCharacter != null && a.playerCharacter.RoomPlayer == player);
            }
            return null;
        }

        //IAIContext
        public GameObject Owner { get; set; }

        public AIObjectiveBoard Objectives => _objectivesBoard;

        public Transform Transform
        {
            get
            {
                // Caches the Transform on first access so later reads reuse it.
                if (_transform == null)
                {
                    _transform = transform;
                }
                return _transform;
            }
        }

        /// <summary>
        /// Registers the agent in the static list and creates its objective board component and
        /// decision runner; overrides must call base.Awake.
        /// </summary>
        protected virtual void Awake()
        {
            if (_agents == null)
            {
                _agents = new List<AIAgent>();
            }
            _agents.Add(this);

            _objectivesBoard = gameObject.AddComponent<AIObjectiveBoard>();
            _decisionRunner = new AIDecisionRunner();
        }

        private void Start()
        {
            _running = false;

            if (GameManagers.Match != null)
            {
                // Subscribing lets a later change to PLAY start initialization and a change to END
                // halt the loop.
                GameManagers.Match.OnStateChanged += _OnGameStateChanged;
            }

            // When the match is already playing, no PLAY event will come, so initialization is
            // started after initDelayTime instead.
            if (GameManagers.Match != null && GameManagers.Match.GetStateServer() == MatchManager.State.PLAY)
            {
                StartCoroutine(_LateInitRoutine());
            }
        }

        /// <summary>
        /// Unregisters from the static list and from the match event so the handler does not run on
        /// a destroyed agent.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_agents != null)
            {
                _agents.Remove(this);
            }

            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= _OnGameStateChanged;     
            }
        }

        private void _OnGameStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:
                    StartCoroutine(_InitRoutine());
                    break;

                case MatchManager.State.END:
                    // END only clears _running; unlike Stop, it does not stop the current
                    // decision's actions.
                    _running = false;
                    break;

                default:
                    break;
            }
        }

        private IEnumerator _LateInitRoutine()
        {
            yield return new WaitForSeconds(initDelayTime);
            // Waits for Initialize, which SetCharacter calls, because the decisions and reasoners
            // come from modules that Initialize spawns.
            yield return new WaitUntil(() => _initialized);

            _InitialiseDecisions();
        }

        private IEnumerator _InitRoutine()
        {
            yield return new WaitUntil(() => _initialized);

            _InitialiseDecisions();
        }

        /// <summary>
        /// Initializes every decision and reasoner with this agent, then enables the Update loop;
        /// reasoners also initialize their own decision lists.
        /// </summary>
        private void _InitialiseDecisions()
        {
            foreach (AIDecision decision in decisions)
            {
                decision.Initialize(this);
            }

            for (int i = 0; i < reasoners.Count; i++)
            {
                reasoners[i].Initialize(this);
            }

            _running = true;
        }

        private void SetCharacter(IPlayerCharacter character)
        {
            playerCharacter = character;
            Initialize();
        }

        private void Update()
        {
            if (!_running)
            {
                return;
            }

            if (GameManagers.Match == null)
            {
                return;
            }

            // Resets waypoint active flags and scores each frame so sensors and reasoners start
            // from zero.
            if (waypointSet)
            {
                waypointSet.Clear();
            }

            //Determine top bias for decision evaluation
            if (decisionBiasingDirty)
            {
                // The threshold starts from zero, so negative biases never raise it. For example,
                // biases 0, 2 and 5 give a threshold of 5, and only decisions with bias 5 are
                // evaluated below.
                _currentBiasThreshold = 0.0f;
                for (int i = 0; i < decisions.Count; i++)
                {
                    float bias = decisions[i].GetBias();
                    if (bias > _currentBiasThreshold)
                    {
                        _currentBiasThreshold = bias;
                    }
                }

                decisionBiasingDirty = false;
            }

            for (int i = 0; i < sensors.Count; i++)
            {
                // A sensor runs only if its inclusive range lowerBias..upperBias contains the
                // threshold; for example, a range of 0..1 skips the sensor once the threshold is
                // 5.
                if (sensors[i].enabled && sensors[i].lowerBias <= _currentBiasThreshold && sensors[i].upperBias >= _currentBiasThreshold)
                {
                    sensors[i].Run();
                }
            }

            AIDecision bestDecision = null;
            float bestScore = 0.0f;
            for (int i = 0; i < decisions.Count; i++)
            {
                var decision = decisions[i];

                if (decision.GetBias() < _currentBiasThreshold)
                {
                    continue;
                }

                decision.Evaluate();

                float score = decision.GetScore();
                // GetScore includes the bias, so a decision can win on bias alone. A total of
                // exactly zero is never picked, and on a tie the earlier decision is kept.
                if (score != 0.0f && score > bestScore)
                {
                    bestScore = score;
                    bestDecision = decision;
                }
            }

            for (int i = 0; i < reasoners.Count; i++)
            {
                reasoners[i].Think();

                AIAppraisal appraisal = reasoners[i].GetAppraisal();
                // Reasoner appraisals compete on the same scale as direct decisions and must
                // strictly beat the best score so far.
                if (appraisal != null && appraisal.score > bestScore)
                {
                    bestScore = appraisal.score;
                    bestDecision = appraisal.bestDecision;
                }
            }

            // A null pick makes the runner deselect and stop whatever decision it was running.
            _decisionRunner.Run(bestDecision);
        }

        /// <summary>
        /// Order matters. Spawners run first so their modules can append decisions, reasoners,
        /// sensors and a waypoint set. Properties and objective groups follow, and sensors last
        /// receive the final waypoint set and the agent. Setting _initialized releases the init
        /// routines.
        /// </summary>
        public void Initialize()
        {
            AIAgentModuleSpawner[] spawners = GetComponentsInChildren<AIAgentModuleSpawner>();
            foreach (AIAgentModuleSpawner spawner in spawners)
            {
                spawner.Spawn(this);
            }

            AIProperty[] properties = GetComponentsInChildren<AIProperty>();
            foreach (AIProperty property in properties)
            {
                _properties.Add(property.name, property);
                property.Initialize(this);
            }

            AIObjectiveGroup[] groups = GetComponentsInChildren<AIObjectiveGroup>();
            foreach (AIObjectiveGroup group in groups)
            {
                group.Initialize(this);
            }

            foreach (AISensor sensor in sensors)
            {
                sensor.WaypointSet = waypointSet;
                sensor.Agent = this;
            }

            _initialized = true;
        }

        public void Stop()
        {
            _decisionRunner.Stop();
            _running = false;
        }

        public void ActivateBehaviour(AIModuleBehaviourConfig behaviour)
        {
            if (_moduleBehaviours == null)
            {
                _moduleBehaviours = new HashSet<AIModuleBehaviourConfig>();
            }

            if (!_moduleBehaviours.Contains(behaviour))
            {
                _moduleBehaviours.Add(behaviour);
            }
        }

        public bool HasActiveBehaviour(AIModuleBehaviourConfig behaviour)
        {
            if (_moduleBehaviours == null)
            {
                return false;
            }

            return _moduleBehaviours.Contains(behaviour);
        }

        public IAIProperty GetProperty(string name)
        {
            AIProperty prop = null;
            // Yields null when no property has that name.
            _properties.TryGetValue(name, out prop);

            return prop;
        }
    }
}
