/*
 * When the sibling GameSequence plays, this sets the match mode's character description under
 * characterName. With fromCampaign set, it uses the current campaign entry's faction and
 * description. Otherwise it uses a HERO with the avatar chosen in saved progression data.
 */
using TalviNix.Inventory;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    public class SetPlayerCharacter : MonoBehaviour
    {
        public string characterName = "Player";
        public bool fromCampaign = true;

        private void Awake()
        {
            GetComponent<GameSequence>().OnPlay += _OnSequencePlay;
        }

        private void _OnSequencePlay()
        {
            var cc = GameManagers.Match.Mode.GetComponent<CharacterCollection>();
            if (fromCampaign)
            {
                var campaignItem = GameManagers.Progression.Campaign.Current;
                // With no current campaign entry nothing is set, and the progression fallback is
                // not tried.
                if (campaignItem != null)
                {
                    cc.SetCharacterDescription(characterName, campaignItem.Character.faction, campaignItem.Character.characterDescription);
                }
            }
            else if (ProgressionManager.PlayerProgressionData)
            {
                cc.SetCharacterDescription(characterName, PlayerFaction.HERO, new CharacterDescription
                {
                    avatarId = ProgressionManager.PlayerProgressionData.selectedVikAvatarType
                });
            }
        }
    }
}
