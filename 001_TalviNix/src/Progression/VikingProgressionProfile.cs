/*
 * Viking character profile asset that supplies its avatar type, faction, names, descriptions and
 * portrait from serialized fields.
 */
using System;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix.Progression
{
    [CreateAssetMenu(fileName = "VikingProgressionProfile", menuName = "TalviNix/Config/Progression/VikingProfile")]
    public class VikingProgressionProfile : CharacterProgressionProfile
    {
        /// <summary>
        /// Faction defaults to HERO and is marked ReadOnly.
        /// </summary>
        [SerializeField, ReadOnly]
        PlayerFaction _faction = PlayerFaction.HERO;

        public override Int32 AvatarType => _avatarType;

        public override PlayerFaction Faction => _faction;

        [SerializeField] String _formalName;

        public override String FormalName
        {
            // The stored name is treated as a localization tag when a LocalizationManager exists
            // and is otherwise returned as is; the descriptions are returned unlocalized.
            get => LocalizationManager.Instance != null ? LocalizationManager.Instance.TryGetLocalizedText(_formalName) : _formalName;
        }

        [SerializeField] String _detailedDescription;

        public override String DetailedDescription => _detailedDescription;

        [SerializeField] String _secondaryDetailedDescription;

        public override String SecondaryDetailedDescription => _secondaryDetailedDescription;

        [SerializeField] Sprite _profilePicture;

        public override Sprite ProfilePicture => _profilePicture;

        [SerializeField] Int32 _avatarType;
    }
}
