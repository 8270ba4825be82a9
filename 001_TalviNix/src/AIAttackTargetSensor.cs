/*
 * Feeds attack targets from the shared targeting manager into the agent as objectives. Initialize
 * subscribes to target registration and replays the targets already collected for the configured
 * affiliation. Later registrations pass an affiliation check before reaching _AddTarget, which
 * subclasses override to build objectives.
 */
using System.Collections.Generic;

namespace TalviNix
{
	public class AIAttackTargetSensor : AISensor
	{
		public TargetAffiliation targetAffiliation;

		protected Dictionary<AttackTarget, AIObjective> _targetObjectives;
		protected AIAddEntityObjective _objectiveFactory;

		private void Awake()
		{
			_targetObjectives = new Dictionary<AttackTarget, AIObjective>();
			_objectiveFactory = GetComponent<AIAddEntityObjective>();
		}

		private void OnEnable()
		{
			// Subscribes here only once _initialized is set, so enabling before Initialize leaves
			// the first subscription to Initialize itself.
			if (_initialized && GameManagers.Targeting != null)
			{
				GameManagers.Targeting.OnTargetRegistered += _OnTargetAdded;
			}
		}

		private void OnDisable()
		{
			if (GameManagers.Targeting)
			{
				GameManagers.Targeting.OnTargetRegistered -= _OnTargetAdded;
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			if (GameManagers.Targeting)
			{
				GameManagers.Targeting.OnTargetRegistered += _OnTargetAdded;

				TargetManager.AttackTargetsCollection targets = GameManagers.Targeting.GetTargetCollection(targetAffiliation);
				if (targets != null)
				{
					for (int i = 0; i < targets.Count; i++)
					{
						_AddTarget(targets[i]);
					}
				}
			}
		}

		private void _OnTargetAdded(AttackTarget target)
		{
			// The affiliation check is a bit mask test: a target passes if it shares at least one
			// bit with targetAffiliation. For example, a mask of 0b011 accepts 0b010 but skips
			// 0b100.
			if ((targetAffiliation & target.GetTargetAffiliation()) == 0)
			{
				return;
			}

			_AddTarget(target);
		}

		/// <summary>
		/// Hook for subclasses; the base class does nothing with a target.
		/// </summary>
		protected virtual void _AddTarget(AttackTarget target)
		{
		}
	}
}
