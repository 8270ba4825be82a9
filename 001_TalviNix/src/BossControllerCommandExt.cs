using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// One tick of a boss's input, with the pose of its geometry root bone.
    /// </summary>
    public class BossControllerCommandExt : Bolt.Command
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Target;
        public bool PrimaryAttack;
        public bool SecondaryAttack;
        public bool SpecialAttack;
        public bool SpecialPrimaryTrigger;
        public bool SpecialSecondaryTrigger;
        public Quaternion GeometryRotation;
        public Vector3 GeometryPosition;

        /// <summary>
        /// The input the controller set; the command carries its input fields itself.
        /// </summary>
        public BossControllerCommandExt Input
        {
            get { return this; }
        }

        public static BossControllerCommandExt Create()
        {
            return new BossControllerCommandExt();
        }
    }
}
