/*
 * Scores one candidate set of actions for utility AI. Evaluate combines its considerations'
 * utility scores by the Max, Sum or Mul rule, scales the result by weightMultiplier, and applies
 * the select and deselect thresholds, cooldown and action-completion rules; GetScore then adds the
 * current bias. The agent or a reasoner picks the best score, and the runner calls Select, then
 * RunActions every frame, then Deselect and StopActions when it switches. Initialize must run
 * after Awake to pass the agent to actions and considerations.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class AIDecision : MonoBehaviour
    {
        public enum EvaluationType
        {
            Max,
            Sum,
            Mul
        }

        private delegate float _Evaluate(AIDecision decision);

        public float weightMultiplier = 1.0f;
        public EvaluationType evaluation;

        /// <summary>
        /// Minimum raw score an idle decision needs to score at all; a value of 0 or below disables
        /// the gate.
        /// </summary>
        public float selectScore;
        /// <summary>
        /// While running, a raw score below this releases the held running score; a value of 0 or
        /// below disables the check.
        /// </summary>
        public float deselectScore;

        /// <summary>
        /// normalBias is the default bias, which RemoveBias restores; selectedBias is added to
        /// weightMultiplier to form the running score on Select.
        /// </summary>
        public float normalBias;
        public float selectedBias;

        /// <summary>
        /// When set, Deselect blocks evaluation for a random time between minCooldown and
        /// maxCooldown.
        /// </summary>
        public bool cooldown;
        public float minCooldown;
        public float maxCooldown;

        [HideInInspector] public List<AIConsideration> considerations;
        [HideInInspector] public List<AIAction> actions;

        private float _score;
        protected float _bias;

        protected bool _isRunning;
        /// <summary>
        /// _runningScore is the score held while selected, and zero means nothing is held.
        /// _evaluate is cleared during cooldown and by RunActions.
        /// </summary>
        protected float _runningScore;
        protected bool _evaluate = true;

        protected List<IConsideration> _considerations;
        protected AIAgent _agent;
        /// <summary>
        /// True when any action is not interruptible. In that case a running decision keeps its
        /// running score until every action finishes.
        /// </summary>
        protected bool _waitForActions;

        /// <summary>
        /// Indexed by the EvaluationType value, so the order must match the enum: Max, Sum, Mul.
        /// </summary>
        private static _Evaluate[] _evaluateMethods =
        {
            _EvaluateMax,
            _EvaluateSum,
            _EvaluateMul
        };

        private void Awake()
        {
            _considerations = new List<IConsideration>();
            // Inspector considerations come first, followed by every IConsideration found on this
            // object or its children.
            foreach (var sc in considerations)
            {
                _considerations.Add(sc);
            }

            var customConsiderations = GetComponentsInChildren<IConsideration>();
            foreach (var cc in customConsiderations)
            {
                _considerations.Add(cc);
            }

            for (int i = 0; i < actions.Count; ++i)
            {
                if (!actions[i].IsInterruptible())
                {
                    _waitForActions = true;
                    break;
                }
            }

            _bias = normalBias;
            _isRunning = false;
            _runningScore = 0;
        }

        public void Select()
        {
            _isRunning = true;
            // For example, weightMultiplier 1 and selectedBias 0.5 give a running score of 1.5,
            // which Evaluate may hold while the decision runs.
            _runningScore = weightMultiplier + selectedBias;
        }

        public void Deselect()
        {
            _isRunning = false;
            _runningScore = 0;

            if (cooldown)
            {
                StartCoroutine(_WaitCooldown());
            }
        }

        private IEnumerator _WaitCooldown()
        {
            _evaluate = false;
            yield return new WaitForSeconds(UnityEngine.Random.Range(minCooldown, maxCooldown));
            _evaluate = true;
        }

        public void Evaluate()
        {
            // During cooldown the evaluated score is 0, although GetScore still adds the bias.
            if (cooldown && !_evaluate)
            {   
                _score = 0;
                return;
            }

            // A decision waiting on non-interruptible actions keeps its running score and skips
            // its considerations.
            if (_waitForActions && _isRunning && _runningScore != 0.0f)
            {
                _score = _runningScore;
                return;
            }

            float score = _evaluateMethods[(int)evaluation](this);

            // While running with a deselectScore set, a raw score below it is reported as is;
            // otherwise the running score is held. For example, with deselectScore 0.3 and running
            // score 1.5, raw 0.2 gives 0.2 and raw 0.6 gives 1.5.
            if (_isRunning)
            {
                if (deselectScore > 0.0f)
                {
                    if (score < deselectScore)
                    {
                        _score = score;
                        return;
                    }
                    else
                    {
                        score = _runningScore;
                    }
                }
            }
            else
            {
                // An idle decision below selectScore scores 0; for example, selectScore 0.5 turns
                // raw 0.4 into 0 and keeps 0.7.
                if (selectScore > 0.0f)
                {
                    if (score < selectScore)
                    {
                        _score = 0.0f;
                        return;
                    }
                    else
                    {
                        _score = score;
                        return;
                    }
                }
            }
            
            _score = score;
        }

        /// <summary>
        /// Takes the largest weight times utility across considerations. The result is 0 when there
        /// are no considerations or none is positive.
        /// </summary>
        private static float _EvaluateMax(AIDecision decision)
        {
            float max = 0.0f;
            for (int i = 0; i < decision._considerations.Count; i++)
            {
                var consideration = decision._considerations[i];
                float score = consideration.GetWeight() * consideration.GetUtilityScore();

                if (score > max)
                {
                    max = score;
                }
            }
            return max * decision.weightMultiplier;
        }

        /// <summary>
        /// Averages utility scores and does not use consideration weights. For example, 0.2, 0.6
        /// and 1.0 average to 0.6 before the multiplier; no considerations give 0.
        /// </summary>
        private static float _EvaluateSum(AIDecision decision)
        {
            float sum = 0.0f;
            for (int i = 0; i < decision._considerations.Count; i++)
            {
                var consideration = decision._considerations[i];
                sum += consideration.GetUtilityScore();
            }
            if(decision._considerations.Count != 0)
                sum /= decision._considerations.Count;
            return sum * decision.weightMultiplier;
        }

        /// <summary>
        /// Multiplies utility scores and stops as soon as the product is zero; with no
        /// considerations the result is 1 times the multiplier.
        /// </summary>
        private static float _EvaluateMul(AIDecision decision)
        {
            float mul = 1.0f;

            for (int i = 0; i < decision._considerations.Count; i++)
            {
                var consideration = decision._considerations[i];
                mul *= consideration.GetUtilityScore();
                if (mul == 0)
                {
                    break;
                }
            }
            return mul * decision.weightMultiplier;
        }

        public float GetScore()
        {
            return _score + _bias;
        }

        public void Initialize(AIAgent agent)
        {
            _agent = agent;

            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].Initialize(agent);
            }

            for (int i = 0; i < _considerations.Count; i++)
            {
                _considerations[i].Initialize(agent);
            }
        }

        /// <summary>
        /// Runs each action once, then clears _evaluate. For a decision with non-interruptible
        /// actions, it clears the running score once every action reports finished; otherwise it
        /// sets _evaluate back.
        /// </summary>
        public void RunActions()
        {
            int finishedCount = 0;
            for (int i = 0; i < actions.Count; ++i)
            {
                actions[i].Run();

                if (actions[i].HasFinished())
                {
                    ++finishedCount;
                }    
            }

            _evaluate = false;
            if (_waitForActions)
            {
                if (finishedCount == actions.Count)
                {
                    _runningScore = 0;
                    return;
                }
                _evaluate = true;
            }
        }

        public void StopActions()
        {
            for (int i = 0; i < actions.Count; ++i)
            {
                actions[i].Stop();
            }
        }

        /// <summary>
        /// True while a decision with non-interruptible actions still holds a running score.
        /// </summary>
        public bool IsWaitingForActions()
        {
            return _waitForActions && _runningScore != 0;
        }

        /// <summary>
        /// Replaces the current bias rather than adding to it; requires Initialize to have set
        /// _agent.
        /// </summary>
        public void AddBias(float bias)
        {
            _bias = bias;
            _agent.decisionBiasingDirty = true;
        }

        public void RemoveBias()
        {
            _bias = normalBias;
            _agent.decisionBiasingDirty = true;
        }

        public float GetBias()
        {
            return _bias;
        }
    }
}
