/*
 * Attribute marking a field as a player-adjustable bool; tag and client flag go to the base.
 */
using UnityEngine;

namespace TalviNix.CustomParameters
{
    public class BoolModifiableParam : PlayerModifiableParamAttribute
    {
        public BoolModifiableParam(string tagName, bool clientSensitive = false) : base(tagName, clientSensitive)
        {

        }
    }
}
