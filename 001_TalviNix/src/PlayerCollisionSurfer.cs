/*
 * Switches between two colliders by command. A counter of surf activations minus deactivations
 * decides whether the surf collider is enabled and whether the normal collider acts as a trigger.
 */
using UnityEngine;

namespace TalviNix
{
    public class PlayerCollisionSurfer : PlayerCollision
    {
        public enum Command : int
        {
            surfActivate = 0,
            surfDeactivate = 1,
        }

        public Collider normalCollider;
        public Collider surfCollider;
    
        private int _surfActiveFlags;

        public override void Execute(int commandId)
        {
            base.Execute(commandId);
            switch ((Command)commandId)
            {
                case Command.surfActivate:
                    _surfActiveFlags++;
                    break;
                case Command.surfDeactivate:
                    _surfActiveFlags--;
                    break;
            }

        
            // Counting allows nested requests: two activations and one deactivation leave the
            // count at 1, so surfing stays on. Unknown ids leave the count unchanged but still
            // reapply the state.
            if (_surfActiveFlags > 0)
            {
                surfCollider.enabled = true;
                normalCollider.isTrigger = true;
            }
            else
            {
                surfCollider.enabled = false;
                normalCollider.isTrigger = false;
            }
        }
    }
}
