using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Copies a property to another property
    /// </summary>
    public class AICopyPropertyAction : AIAction
    {
        /// <summary>
        /// Both properties must be assigned, because Begin copies without a null check.
        /// </summary>
        public AIProperty src;
        public AIProperty dst;

        public override void Begin()
        {
            base.Begin();
            // Copies properties
            src.CopyTo(dst);
        }
    }
}
