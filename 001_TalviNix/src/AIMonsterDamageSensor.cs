/*
 * Latches damage events from the monster's minion into a boolean property. The handler, subscribed
 * in Initialize, sets a flag for matching damage and may add the attacker as an objective.
 * Evaluate publishes the flag and clears it, so the property stays true for one evaluation per
 * burst of hits.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIMonsterDamageSensor : AISensor
	{
		[Header("Settings")]
		public DamageType damageType;
		public AIBoolProperty damageReceived;
		public bool addAttackerObjective = true;

		private BaseMinion _minion;
		private AIAddEntityObjective _addObjective;
		
		private bool _damageReceived;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				AIMonsterAgent agent = Agent as AIMonsterAgent;
				if (agent)
				{
					_minion = agent.minion;
					_minion.OnDamageReceived += _DamageReceivedHandler;
				}
			}

			_addObjective = GetComponent<AIAddEntityObjective>();
		}

		public void _DamageReceivedHandler(EntityId attacker, float value, DamageType type)
		{
			// DamageType.Unknown acts as a wildcard that accepts every type.
			if (damageType == DamageType.Unknown || type == damageType)
			{
				// Add attacker objective
				if (addAttackerObjective && _addObjective != null && attacker != EntityId.Invalid)
				{
					// check objective doesn't already exist
					if (Agent.Objectives.GetObjective(attacker.GameObject) == null)
					{
						// Runs only when no objective for that attacker's GameObject exists, so
						// the same attacker is not added twice.
						_addObjective.AddEntity(Agent, attacker.GameObject.GetComponent<Entity>());
					}
				}

				_damageReceived = true;
			}
		}

		public override void Evaluate ()
		{
			base.Evaluate();

			if (damageReceived != null)
			{
				damageReceived.Value = _damageReceived;
				_damageReceived = false;
			}
		}
	}
}
