using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The utility AI: a reasoner picks the decision its considerations score highest and runs its actions.</summary>
    public class AIDecisionTests
    {
        private class CountingAction : AIAction
        {
            public int begun, executed, ended;
            public override void Begin() { base.Begin(); begun++; }
            public override void Execute() { base.Execute(); executed++; }
            public override void End() { base.End(); ended++; }
        }

        public AIDecisionTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        private static AIDecision Decision(Transform parent, float considerationScore, out CountingAction action)
        {
            var obj = new GameObject("Decision");
            obj.SetActive(false);
            obj.transform.SetParent(parent);
            var decision = obj.AddComponent<AIDecision>();
            action = obj.AddComponent<CountingAction>();
            decision.considerations = new List<AIConsideration>();
            decision.actions = new List<AIAction> { action };
            var consideration = new GameObject("Consideration");
            consideration.transform.SetParent(obj.transform);
            consideration.AddComponent<AIConstantConsideration>().score = considerationScore;
            obj.SetActive(true);
            return decision;
        }

        [Fact]
        public void TheDecisionWithTheBestConsiderationsIsChosenAndOnlyItsActionsRun()
        {
            var brain = new GameObject("Brain");
            brain.SetActive(false);
            var reasoner = brain.AddComponent<AIReasoner>();
            var runner = brain.AddComponent<AIReasonerAction>();
            AIDecision weak = Decision(brain.transform, 0.2f, out CountingAction weakAction);
            AIDecision strong = Decision(brain.transform, 0.7f, out CountingAction strongAction);
            reasoner.decisions = new List<AIDecision> { weak, strong };
            runner.reasoner = reasoner;
            brain.SetActive(true);

            runner.Initialize(null);
            runner.Run();
            runner.Run();

            Assert.Same(strong, reasoner.GetAppraisal().bestDecision);
            Assert.Equal(1, strongAction.begun);
            Assert.Equal(2, strongAction.executed);
            Assert.Equal(0, weakAction.begun);
        }
    }
}
