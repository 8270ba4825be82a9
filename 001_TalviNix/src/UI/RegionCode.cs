/*
 * Holds a region code with its display string and a localize flag. The static c_empty is the
 * default value, so its strings are null and its flag is false.
 */
using System;

namespace TalviNix.UI
{
    [Serializable]
    public struct RegionCode
    {
        public string code;
        public string localizedString;
        public bool localize;

        public static RegionCode c_empty;
    }
}
