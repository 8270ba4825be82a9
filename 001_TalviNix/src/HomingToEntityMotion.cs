using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Flies straight at an entity that may move: parameters[0].x is the entity id and
    /// parameters[0].y the speed. The motion ends on reaching the entity or when the entity is
    /// gone.
    /// </summary>
    public class HomingToEntityMotion : MotionBehaviour
    {
        private EntityId _targetId;
        private float _speed;
        private Entity _target;

        /// <summary>
        /// Zero once the target is gone, so a waiting caller sees it as reached.
        /// </summary>
        public float GetSquareDistanceToTarget
        {
            get
            {
                if (_target == null)
                {
                    return 0.0f;
                }
                return VectorMath.V3DeltaSqrMagnitude(Transform.position, _target.transform.position);
            }
        }

        public override bool Setup(Vector3[] parameters)
        {
            if (parameters == null || parameters.Length < 1)
            {
                return false;
            }

            _targetId = new EntityId((uint)parameters[0].x);
            _speed = parameters[0].y;
            _target = Entity.FindEntityObject<Entity>(_targetId);
            return true;
        }

        protected override bool _Move(float deltaTime)
        {
            if (_target == null)
            {
                return false;
            }

            Vector3 targetPosition = _target.transform.position;
            Transform.position = Vector3.MoveTowards(Transform.position, targetPosition, _speed * deltaTime);
            return Transform.position != targetPosition;
        }
    }
}
