// Stand-in for Bolt's EntityBehaviour: a component of a networked entity that Bolt calls on attach, control and commands.
using UnityEngine;

namespace Bolt
{
    public abstract class EntityBehaviour : MonoBehaviour
    {
        BoltEntity _entity;

        /// <summary>The BoltEntity on this object.</summary>
        public BoltEntity entity
        {
            get
            {
                if (_entity == null)
                {
                    _entity = GetComponent<BoltEntity>();
                }
                return _entity;
            }
        }

        public virtual void Attached()
        {
        }

        public virtual void Detached()
        {
        }

        /// <summary>Called each poll on the peer that controls the entity, to queue its input.</summary>
        public virtual void SimulateController()
        {
        }

        /// <summary>Called on the owner for each queued command.</summary>
        public virtual void ExecuteCommand(Command command, bool resetState)
        {
        }

        /// <summary>Called on the owner when a remote controller sent no command for a tick.</summary>
        public virtual void MissingCommand(Command previous)
        {
        }
    }
}
