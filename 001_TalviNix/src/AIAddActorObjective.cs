/*
 * Turns an entity into an AIActorObjective only when it is an Actor, copying this component's
 * designation and priority and taking the actor's ActorAttackTarget if it has one; other entities
 * are ignored.
 */
using UnityEngine;

namespace TalviNix
{
    public class AIAddActorObjective : AIAddEntityObjective
    {

        public override void AddEntity(AIAgent agent, Entity entity)
        {
            var actor = entity as Actor;
            if (actor)
            {
                var objective = new AIActorObjective()
                {
                    actor = actor,
                    actorTarget = actor.GetComponent<ActorAttackTarget>(),
                    designation = designation,
                    priority = priority,
                };
                
                agent.Objectives.AddObjective(objective);
            }
        }
    }
}
