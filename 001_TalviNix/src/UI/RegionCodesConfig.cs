/*
 * Asset holding a serialized array of region codes, indexed into a dictionary by code string when
 * enabled, so a lookup returns the matching entry or the empty region code.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.UI
{
    [CreateAssetMenu(fileName = "RegionCodesConfig", menuName = "TalviNix/Config/Game/RegionCodesConfig")]
    public class RegionCodesConfig : ScriptableObject
    {
        Dictionary<string, RegionCode> _codes;

        public RegionCode[] regionCodes;

        private void OnEnable()
        {
            _codes = new Dictionary<string, RegionCode>();
            for (int i = 0; i < regionCodes.Length; i++)
            {
                // With duplicate codes the first entry in array order wins, and the later ones are
                // skipped so Add never throws.
                if(!_codes.ContainsKey(regionCodes[i].code))
                {
                    _codes.Add(regionCodes[i].code, regionCodes[i]);
                }
            }
        }

        public RegionCode GetRegionCode(string code)
        {
            RegionCode __regioncode = RegionCode.c_empty;
            if(code != null && !_codes.TryGetValue(code, out __regioncode))
                __regioncode = RegionCode.c_empty;

            return __regioncode;
        }
    }
}
