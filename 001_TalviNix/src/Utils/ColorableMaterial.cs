/*
 * Names a material to colour and the colour fields on it to set.
 */
using System;

namespace TalviNix.Utils
{
    [Serializable]
    public struct ColorableMaterial
    {
        public string materialNameToBeColored;

        public string[] materialColorFields;
    }
}
