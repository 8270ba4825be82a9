using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// One tick of a boss's input, with its turn and velocity.
    /// </summary>
    public class BossControllerCommandMovement : Bolt.Command
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Target;
        public bool PrimaryAttack;
        public bool SecondaryAttack;
        public bool SpecialAttack;
        public bool SpecialPrimaryTrigger;
        public bool SpecialSecondaryTrigger;
        public float Turn;
        public float Velocity;

        /// <summary>
        /// The input the controller set; the command carries its input fields itself.
        /// </summary>
        public BossControllerCommandMovement Input
        {
            get { return this; }
        }

        public static BossControllerCommandMovement Create()
        {
            return new BossControllerCommandMovement();
        }
    }
}
