using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// One tick of a hero's input: its transform, attacks, movement, evade and combo phase.
    /// </summary>
    public class VikingControllerCommand : Bolt.Command
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public bool PrimaryAttack;
        public bool SecondaryAttack;
        public bool SpecialAttack;
        public Vector2 Movement;
        public Vector3 Evade;
        public int ComboPhase;

        /// <summary>
        /// The input the controller set; the command carries its input fields itself.
        /// </summary>
        public VikingControllerCommand Input
        {
            get { return this; }
        }

        public static VikingControllerCommand Create()
        {
            return new VikingControllerCommand();
        }
    }
}
