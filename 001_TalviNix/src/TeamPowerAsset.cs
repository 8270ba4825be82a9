using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// A team power; its type's name is the combo name TeamworkSuccess reports, which the stats
    /// count by.
    /// </summary>
    public class TeamPowerAsset : ScriptableObject
    {
        public enum TeamPowerType { Shield }
    }
}
