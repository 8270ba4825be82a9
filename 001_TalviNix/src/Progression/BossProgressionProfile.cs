/*
 * Asset that supplies one boss's display data and identity to CharacterProgressionProfile
 * consumers through read-only overrides of its serialized fields. Only FormalName does extra work,
 * passing the stored text through localization when a localization manager exists.
 */
namespace TalviNix.Progression
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "BossProgressionProfile", menuName = "TalviNix/Config/Progression/BossProfile")]
	public class BossProgressionProfile : CharacterProgressionProfile
	{
		[SerializeField] private string _formalName;
		[SerializeField] private string _detailedDescription;
		[SerializeField] private string _secondaryDetailedDescription;
		[SerializeField] private Sprite _profilePicture;
		[SerializeField] private int _avatarType;

		/// <summary>
		/// The Inspector shows the faction without allowing edits, and nothing here assigns it.
		/// </summary>
		[SerializeField, ReadOnly] private PlayerFaction _faction;

		// Accessor
		public override int AvatarType { get => _avatarType; }
		public override PlayerFaction Faction { get => _faction; }

		public override string FormalName
		{
			get
			{
				// Without a LocalizationManager instance, the stored _formalName is returned
				// unchanged.
				if (LocalizationManager.Instance != null)
				{
					return LocalizationManager.Instance.TryGetLocalizedText(_formalName);
				}

				return _formalName;
			}
		}
		public override string DetailedDescription { get => _detailedDescription; }
		public override string SecondaryDetailedDescription { get => _secondaryDetailedDescription; }
		public override Sprite ProfilePicture { get => _profilePicture; }
	}
}
