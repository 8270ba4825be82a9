using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Draws attention to a HUD object; a highlighting GameObjectsFilter applies it to each object
    /// it enables.
    /// </summary>
    public class HudHighlight : MonoBehaviour
    {
        public virtual void Apply(GameObject target)
        {
        }
    }
}
