/*
 * Plain data holder for one player's name, color, ids, AI level and mimic flag.
 */
using UnityEngine;

namespace TalviNix
{
    public class PlayerDescription
    {
        public string name;
        public Color color;
        public int localId;
        public int aiLevel;
        public bool isMimic;
        public string playFabId;
    }
}
