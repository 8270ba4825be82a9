using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     PlayStation 4 save data preferences.
    /// </summary>
    [DisallowMultipleComponent]
    public class PS4Storage : PlatformStorage
    {
        [Header("Save data preferences")]
        public string saveTitle = "Save Data";
        /// <summary>
        /// Title and detail strings shown for the save data entry on the console.
        /// </summary>
        public string saveDetail = "Bossgard save data files";
    } // PS4Storage
} // TalviNix
