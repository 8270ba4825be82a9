/*
 * Nests a reasoner inside an action. Each Execute lets the reasoner think and hands its best
 * decision to a private decision runner, which Begin resets and End stops. The action cannot be
 * interrupted and finishes once the runner has no current decision, or that decision is no longer
 * waiting for actions.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIReasonerAction : AIAction
	{
		public AIReasoner reasoner;
		private AIDecisionRunner _runner;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			reasoner.Initialize(agent);
			_runner = new AIDecisionRunner();
		}

		public override void Begin()
		{
			base.Begin();
			_runner.Reset();
		}

		public override void Execute()
		{
			base.Execute();
			reasoner.Think();
			AIAppraisal appraisal = reasoner.GetAppraisal();
			if(appraisal != null)
				_runner.Run(appraisal.bestDecision);
		}

		public override void End()
		{
			base.End();
			_runner.Stop();
		}

		public override bool IsInterruptible()
		{
			return false;
		}

		public override bool HasFinished()
		{
			AIDecision current = _runner.GetCurrentDecision();
			return current == null || !current.IsWaitingForActions();
		}
	}
}
