using TalviNix.Assets;
using TalviNix.Inventory;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// This class listens to the end of an ItemDeispatcher's dispatch action and updates the campaign character
	/// </summary>
	public class UpdateCampaignCharacter : MonoBehaviour
	{
		/// <summary>
		/// The list of possible character for campaign
		/// </summary>
		public PlayableCharacterDescription[] characterProfiles;

		// The item dispatcher
		private ItemDispatcher _dispatcher;

		// Currently applicable campaign
		private ItemCampaign _campaign;

		/// <summary>
		/// Called on awakening. Assign delegates
		/// </summary>
		private void Awake()
		{
			// Save a reference to the item dispatcher
			_dispatcher = GetComponent<ItemDispatcher>();

			// Did we find it?
			if (_dispatcher != null)
				// Add the delegate
				_dispatcher.OnEndDispatch += _OnEndDispatch;
		}

		/// <summary>
		/// Updates the campaign character to the matching profile once the dispatch has ended
		/// </summary>
		private void _OnEndDispatch()
		{
			// Make sure we point to a valid campaign
			_campaign = GameManagers.Progression.Campaign.Current;

			// Is the campaign valid and we have a valid list of profiles?
			if ((_campaign != null) && (characterProfiles != null))

				// If there's only one profile, use it
				if (characterProfiles.Length == 1)
					_campaign.Character = characterProfiles[0];
				else
				{
					// Search the current character
					PlayableCharacterDescription current = _campaign.Character;

					// Search the correct profile
					PlayableCharacterDescription pcd = System.Array.Find(characterProfiles, (cp) => { return cp.faction == current.faction && cp.characterDescription.avatarId == current.characterDescription.avatarId; });

					// Did we find it? Update it
					if (pcd != null) _campaign.Character = pcd;
				}
				
		}
	}
}
