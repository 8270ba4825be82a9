/*
 * Turns a player or avatar entity into a player objective on the agent's objective board. The
 * avatar state's exact runtime type picks the objective kind, and this component's designation and
 * priority are copied onto the objective.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class AIAddPlayerObjective : AIAddEntityObjective 
	{
		private Dictionary<Type, Func<AIPlayerObjective>>	_factories;

		private void Awake ()
		{
			_factories = new Dictionary<Type, Func<AIPlayerObjective>>();
			_factories[typeof(HeroAvatarState)] = () => new AIVikingObjective();
			_factories[typeof(BossAvatarState)] = () => new AIBossObjective();
		}

		public override void AddEntity (AIAgent agent, Entity entity)
		{
			AvatarState avatarState = entity as AvatarState;
			// A player entity is resolved to its avatar state; any other entity leaves it null and
			// is ignored.
			if (avatarState == null)
			{
				PlayerEntity player = entity as PlayerEntity;
				if (player != null)
				{
					avatarState = player.AvatarState;
				}
			}

			if (avatarState != null)
			{
				Func<AIPlayerObjective> factory = null;
				// Lookup is by exact type, so a subclass of either registered avatar state finds
				// no factory and no objective is added.
				if (_factories.TryGetValue (avatarState.GetType(), out factory))
				{
					AIPlayerObjective objective = factory ();
					objective.AvatarState = avatarState;
					objective.designation = designation;
					objective.priority = priority;
					agent.Objectives.AddObjective (objective);
				}
			}
		}
	}
}
