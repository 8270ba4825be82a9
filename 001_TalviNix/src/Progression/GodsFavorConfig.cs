/*
 * Asset holding favor data for each god, plus the currency id and units-per-favor ratio for favor
 * cost; the ratio defaults to one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Progression
{
    /// <summary> Data for all gods in the game </summary>
    [CreateAssetMenu(fileName = "GodsFavorConfig", menuName = "TalviNix/Config/Progression/GodsFavorConfig")]
    public class GodsFavorConfig : ScriptableObject
    {
        [Header("Gods")]
        public List<GodFavorData> gods;

        [Header("Favor cost")]
        public Int32 favorCurrencyId;
        public Single unitsPerFavor = 1;
    }
}
