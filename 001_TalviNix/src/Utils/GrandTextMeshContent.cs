using TalviNix.UI;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;


namespace TalviNix.Utils
{
    /// <summary>
    /// Container describing a text asset: a sequence of localized text string, each of them associated with a
    /// GrandTextStyle that defines the presentation of the text. GrandTextMesh components can take this data as input
    /// to show a text asset.
    /// </summary>
    [CreateAssetMenu(fileName = "GrandTextMeshContent", menuName = "TalviNix/UI/GrandTextContent")]
    public class GrandTextMeshContent : ScriptableObject
    {
        /// <summary>
        /// Entry strings equal to these tokens are replaced at Setup by the active user's name or a
        /// space, and are skipped when no user is active.
        /// </summary>
        public const string c_monikerSubstitution      = "&MonikerName&";
        public const string c_monikerSpaceSubstitution = "&MonikerSpace&";


        /// <summary>
        /// Each entry's style must refer to a styleId in this asset's styles.
        /// </summary>
        [HideInInspector]
        public List<GrandTextMesh.GrandTextEntry> textEntries;

        public List<GrandTextMesh.GrandTextStyle> styles;

        private Dictionary<int, GrandTextMesh.GrandTextStyle> _styles;
        private StringBuilder                                 _stringBuilder;
        private TMP_SpriteAsset                                    _glyphsTable;

        [Header("Special Substitutions")]
        [Space]
        [ReadOnly] public string monikerSubstitutionTag      = c_monikerSubstitution;
        [ReadOnly] public string monikerSpaceSubstitutionTag = c_monikerSpaceSubstitution;
    }
}
