using UnityEngine;


namespace TalviNix
{
    /// <summary>
    /// Reverses the hero's movement.
    /// If applied to the boss, the cursor is inverted
    /// Applied to both boss and hero.
    /// </summary>
    public class Modifier_Sickness : Modifier
    {
        /// <summary>
        /// Sickness does not stack; reversal is applied once in its effect's Begin and undone in
        /// End.
        /// </summary>
        private int _stack = 1;
        
        private ModifierParams_Sickness _config = default;
        
        public override void Setup(int id, ModifierStack avatarState)
        {
            base.Setup(id, avatarState);
            _config = (ModifierParams_Sickness)_parameters;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void Refresh()
        {
            base.Refresh();
        }
    }
}
