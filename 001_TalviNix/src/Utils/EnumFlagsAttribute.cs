using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Marks an enum field whose value is a bit mask of its members, edited as a set of flags.
    /// </summary>
    public class EnumFlagsAttribute : PropertyAttribute
    {
    }
}
