/*
 * Groups its own decisions and reports the best one as an appraisal, which AIAgent compares
 * against its direct decisions each frame. Think resets the working appraisal, evaluates every
 * decision keeping the highest nonzero score, and publishes that appraisal or null. Subclasses can
 * override these steps or hook _AppraisalUpdated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class AIAppraisal
    {
        public AIDecision bestDecision;
        public float score;
    }

    public class AIReasoner : MonoBehaviour
    {
        [HideInInspector] public List<AIDecision> decisions;

        protected AIAgent    _agent;
        protected AIAppraisal _appraisal;
        /// <summary>
        /// When set, _currentAppraisal is the same object as _appraisal, so the next _Reset changes
        /// it; callers read it within the same Think cycle.
        /// </summary>
        protected AIAppraisal _currentAppraisal;

        private void Awake()
        {
            _appraisal = new AIAppraisal();
        }

        public virtual void Initialize(AIAgent agent)
        {
            _agent = agent;

            for (int i = 0; i < decisions.Count; i++)
            {
                decisions[i].Initialize(agent);
            }
        }

        public virtual void Think()
        {
            _Reset();
            _Evaluate();
            _Select();
        }

        public virtual AIAppraisal GetAppraisal()
        { 
            return _currentAppraisal;
        }

        protected virtual void _Reset()
        {
            _appraisal.bestDecision = null;
            _appraisal.score = 0.0f;
        }

        protected virtual void _Evaluate()
        {
            for (int i = 0; i < decisions.Count; i++)
            {
                var decision = decisions[i];
                decision.Evaluate();

                float score = decision.GetScore();
                // Ties keep the earlier decision, and negative totals never win because the
                // working score starts at 0.
                if (score != 0)
                {
                    if (score > _appraisal.score)
                    {
                        _appraisal.score = score;
                        _appraisal.bestDecision = decision;
                        _AppraisalUpdated();
                    }
                }
            }
        }

        protected virtual void _Select()
        {
            if (_appraisal.bestDecision != null)
            {
                _currentAppraisal = _appraisal;
                return;
            }
            _currentAppraisal = null;
        }

        /// <summary>
        /// Called each time _Evaluate finds a better decision.
        /// </summary>
        protected virtual void _AppraisalUpdated()
        {

        }
    }
}
