using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Marks a serialized field that tools fill in and the inspector only shows.
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
