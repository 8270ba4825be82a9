/*
 * Turns actor attack targets into actor objectives using a priority map set on the component.
 * Targets arriving from the base sensor are matched against the map. The first matching entry
 * supplies the objective's designation, priority and lifetime, and the objective is recorded per
 * target and added to the agent.
 */
using System;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
	public class AIObjectiveSensor : AIAttackTargetSensor
	{
        [Serializable]
        public class ActorDesignationPriority
        {
            [EnumFlags]
            public ActorDesignation designation;
            public int priority;
            public ObjectiveDesignation objectiveDesignation;
            public float objectiveLifeTime;
        }

        [Header("Parameters")]
        public ActorDesignationPriority[] priorityMap;

        protected override void _AddTarget(AttackTarget target)
        {
            ActorAttackTarget actorTarget = target as ActorAttackTarget;
            if (actorTarget != null)
            {
                // Targets with no matching entry get no objective.
                ActorDesignationPriority priority = _GetPriority(actorTarget.Actor);
                if (priority != null)
                {
                    AIActorObjective objective = new AIActorObjective();
                    objective.actor = actorTarget.Actor;
                    objective.actorTarget = actorTarget;
                    objective.designation = priority.objectiveDesignation;
                    objective.priority = priority.priority;
                    objective.lifeTime = priority.objectiveLifeTime;
                    // Indexer assignment replaces any earlier objective stored for the same
                    // target.
                    _targetObjectives[actorTarget] = objective;

                    Agent.Objectives.AddObjective(objective);
                }
            }
        }

        private ActorDesignationPriority _GetPriority(Actor actor)
        {
            for (int i = 0; i < priorityMap.Length; i++)
            {
                ActorDesignation designation = priorityMap[i].designation;
                // An entry matches when the actor has every flag in the entry's designation; an
                // entry of A|B matches an actor with A|B|C but not one with only A. An entry with
                // no flags matches any actor, and earlier entries win, so order matters.
                if ((actor.designation & designation) == designation)
                {
                    return priorityMap[i];
                }
            }
            return null;
        }
    }
}
