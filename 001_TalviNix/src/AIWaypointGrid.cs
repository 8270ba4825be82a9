/*
 * Scores a shared grid of waypoints around registered agents. Once running, it acts every
 * updateInterval seconds: it clears the previous active set, marks waypoints within each agent's
 * interestRadius as active, and sets each active waypoint's score to the average of all grid
 * sensors. Running starts after the sensors are initialized, either when the match enters PLAY or
 * after a fixed delay if it was already playing. The most recently awoken grid is published in the
 * static instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class AIWaypointGrid : MonoBehaviour
    {
        public static AIWaypointGrid instance;

        /// <summary>
        /// Grid cell size in world units, used to convert positions into waypoint indices.
        /// </summary>
        [Header("Parameters")]
        public float spacing;
        /// <summary>
        /// widthResolution is the row stride in the flattened array: index = x + z *
        /// widthResolution.
        /// </summary>
        public int widthResolution;
        public int heightResolution;
        /// <summary>
        /// Minimum number of seconds between rescoring passes.
        /// </summary>
        public float updateInterval = 0.05f;
        public AIGridSensor[] sensors;

        /// <summary>
        /// Flattened grid, X first then Z; null entries are skipped.
        /// </summary>
        [HideInInspector] public AIWaypoint[] waypoints;
        /// <summary>
        /// minBounds and maxBounds clamp each agent's search square in X and Z.
        /// </summary>
        [HideInInspector] public Vector3 minBounds;
        public Vector3 maxBounds;

        private float _lastUpdateTime;
        private List<AIWaypoint> _activeWaypoints;
        /// <summary>
        /// Agents added through RegisterAgent; the list exists only after Awake.
        /// </summary>
        private List<AIAgent> _agents;

        private bool _running;

        public void RegisterAgent(AIAgent agent)
        {
            _agents.Add(agent);
        }

        public void UnregisterAgent(AIAgent agent)
        {
            _agents.Remove(agent);
        }

        private void Awake()
        {
            foreach (var sensor in sensors)
            {
                // Each sensor receives the grid before any sensor is initialized.
                sensor.Grid = this;
            }

            _lastUpdateTime = Time.time;

            _activeWaypoints = new List<AIWaypoint>();
            _agents = new List<AIAgent>();

            instance = this;

            _running = false;
        }

        private void Start()
        {
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged += _GameStateChanged;
            }
    
            if (GameManagers.Match != null && GameManagers.Match.GetStateServer() == MatchManager.State.PLAY)
            {
                StartCoroutine(_LateInitRoutine());
            }
        }

        private void Update()
        {
            if (!_running)
            {
                return;
            }

            float currTime = Time.time;
            // The comparison is strict, so a pass runs only after more than updateInterval seconds
            // have elapsed.
            if (currTime - _lastUpdateTime > updateInterval)
            {
                _lastUpdateTime = currTime;

                // Resets the previous pass so waypoints now out of range drop their active flags
                // and scores.
                if (_activeWaypoints.Count != 0)
                {
                    for (int i = 0, j = _activeWaypoints.Count; i < j; i++)
                    {
                        _activeWaypoints[i].active = false;
                        _activeWaypoints[i].score = 0.0f;
                    }
                    _activeWaypoints.Clear();
                }

                for (int i = 0, j = _agents.Count; i < j; i++)
                {
                    _MarkActiveWaypoints(_agents[i]);
                }

                for (int i = 0, j = _activeWaypoints.Count; i < j; i++)
                {
                    float totalScore = 0.0f;
                    for (int k = 0, l = sensors.Length; k < l; k++)
                    {
                        totalScore += sensors[k].Evaluate(_activeWaypoints[i]);
                    }

                    // Divides by the sensor count to average the results; for example, sensor
                    // results 0.2 and 0.8 give 0.5.
                    if (sensors.Length != 0)
                    {
                        totalScore /= sensors.Length;
                    }

                    _activeWaypoints[i].score = totalScore;
                }
            }
        }

        private void _GameStateChanged(MatchManager.State state)
        {
            if (state == MatchManager.State.PLAY)
            {
                _InitialiseWaypoints();
            }
        }

        private void _InitialiseWaypoints()
        {
            for (int i = 0, j = sensors.Length; i < j; i++)
            {
                sensors[i].Initialize();
            }

            _running = true;
        }

        /// <summary>
        /// Clamps a square of side 2 × interestRadius around the agent to the bounds, converts it
        /// to rounded indices, then keeps only waypoints within that radius by full 3D distance.
        /// For example, with minBounds x 0, spacing 2, and an agent at x 10 with radius 4, x runs
        /// from 6 to 14, giving indices 3 to 7.
        /// </summary>
        private void _MarkActiveWaypoints(AIAgent agent)
        {
            Vector3 agentPos = agent.transform.position;
            float minX = Mathf.Max(minBounds.x, agentPos.x - agent.interestRadius);
            float maxX = Mathf.Min(maxBounds.x, agentPos.x + agent.interestRadius);
            float minZ = Mathf.Max(minBounds.z, agentPos.z - agent.interestRadius);
            float maxZ = Mathf.Min(maxBounds.z, agentPos.z + agent.interestRadius);

            int minXInd = Mathf.RoundToInt((minX - minBounds.x) / spacing);
            int maxXInd = Mathf.RoundToInt((maxX - minBounds.x) / spacing);
            int minZInd = Mathf.RoundToInt((minZ - minBounds.z) / spacing);
            int maxZInd = Mathf.RoundToInt((maxZ - minBounds.z) / spacing);

            for (int i = minXInd; i <= maxXInd; i++)
            {
                for (int j = minZInd; j <= maxZInd; j++)
                {
                    var waypoint = waypoints[i + j * widthResolution];
                    if (waypoint != null)
                    {
                        // Waypoints already marked by another agent in this pass are skipped, so
                        // each appears in the active list once.
                        if (!waypoint.active)
                        {
                            if (Vector3.Magnitude(waypoint.transform.position - agentPos) <= agent.interestRadius)
                            {
                                waypoint.active = true;
                                _activeWaypoints.Add(waypoint);
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator _LateInitRoutine()
        {
            // Fixed delay before initializing when the match was already playing at Start.
            yield return new WaitForSeconds(7.0f);

            _InitialiseWaypoints();
        }
    }
}
