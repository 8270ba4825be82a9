using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Base of a screen-space HUD canvas that is not a menu; its subclasses hold the references.
    /// </summary>
    public class HudManager : MonoBehaviour
    {
    }
}
