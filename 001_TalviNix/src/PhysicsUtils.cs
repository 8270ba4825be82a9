using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The game's physics layers and the collider tests its triggers share.
    /// </summary>
    public static class PhysicsUtils
    {
        public const int c_layer_Environment = 8;
        public const int c_layer_Floor = 9;
        public const int c_layer_HardWalls = 10;
        /// <summary>
        /// Objects that sense the environment without being part of it, like the boss's controller.
        /// </summary>
        public const int c_layer_EnvDetection = 11;
        /// <summary>
        /// Heroes of other machines, kept apart so local weapon triggers can leave them out.
        /// </summary>
        public const int c_layer_RemoteHero = 12;
        public const int c_layer_Touchable = 13;

        /// <summary>
        /// Whether the collider's layer is one of the mask's layers.
        /// </summary>
        public static bool CheckColliderAgainstMask(Collider collider, int mask)
        {
            return ((1 << collider.gameObject.layer) & mask) != 0;
        }

        /// <summary>
        /// Finds the player the collider belongs to.
        /// </summary>
        public static bool IsPlayerCollision(Collider collider, out PlayerCollision playerCollision)
        {
            playerCollision = collider.GetComponentInParent<PlayerCollision>();
            return playerCollision != null;
        }

        /// <summary>
        /// Finds the target the collider belongs to; true only for a viable target of another team
        /// than teamId.
        /// </summary>
        public static bool IsMinionTargetCollision(Collider collider, out AttackTarget target, int teamId)
        {
            target = collider.GetComponentInParent<AttackTarget>();
            return target != null && target.GetTeamId() != teamId && target.IsViable();
        }
    }
}
