/*
 * Represents an Actor as a board objective. Attach first lets the base class record the board,
 * then subscribes to the attack target's unregister event, so the objective removes itself from
 * that board when the target goes away. Release drops the subscription again, so the two calls
 * must stay paired. Position queries fetch the actor's transform once and then reuse it.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class AIActorObjective : AIObjective
    {
        public Actor actor;
        public ActorAttackTarget actorTarget;

        private Transform _actorTransform;
        
        public override void Attach(AIObjectiveBoard parentBoard)
        {
            base.Attach(parentBoard);
            
            if (actorTarget)
                actorTarget.OnUnregister += _OnUnregisterActor;
        }

        public override void Release()
        {
            base.Release();
            
            if (actorTarget)
                actorTarget.OnUnregister -= _OnUnregisterActor;
        }

        public override GameObject GetObject()
        {
            if (actor != null)
            {
                return actor.gameObject;
            }

            return null;

        }

        public override Vector3 GetPosition()
        {
            if (_actorTransform == null)
            {
                _actorTransform = actor.transform;
            }
            
            return _actorTransform.position;
        }

        /// <summary>
        /// Distance is measured in the XZ plane only, minus the attack target's width. With a
        /// centre distance of 5 and a width of 2 the result is 3. A centre distance of 1.5 sets
        /// inside and returns 0. Without an attack target the plain centre distance comes back.
        /// </summary>
        public override float GetDistanceToFootprint(Vector3 position, out bool inside)
        {
            if (_actorTransform == null)
            {
                _actorTransform = actor.transform;
            }

            inside = false;
            
            float dist = VectorMath.V3DeltaMagnitudeXZ(position, _actorTransform.position);
            if (actorTarget != null)
            {
                float width = actorTarget.GetTargetWidth();
                if (dist < width)
                {
                    inside = true;
                    return 0.0f;
                }
                
                dist -= width;
            }

            return dist;
        }

        void _OnUnregisterActor()
        {
            Board.RemoveObjective(this);
        }
    }
}
