using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// One tick of a boss's input: its transform, target and attacks.
    /// </summary>
    public class BossControllerCommand : Bolt.Command
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Target;
        public bool PrimaryAttack;
        public bool SecondaryAttack;
        public bool SpecialAttack;
        public bool SpecialPrimaryTrigger;
        public bool SpecialSecondaryTrigger;

        /// <summary>
        /// The input the controller set; the command carries its input fields itself.
        /// </summary>
        public BossControllerCommand Input
        {
            get { return this; }
        }

        public static BossControllerCommand Create()
        {
            return new BossControllerCommand();
        }
    }
}
