using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Adapts the HUD to a tutorial sequence; the sequence calls Apply when it starts.
    /// </summary>
    public class HudFilter : MonoBehaviour
    {
        public virtual void Apply()
        {
        }
    }
}
