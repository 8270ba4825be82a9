/*
 * Lists each human player in the room who has a character, with the character's portrait and
 * localized name and the room player's color and name. The entries are rebuilt from scratch on
 * every activation.
 */
using TalviNix.UI;

using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class OnlineDetailsMenu : SimpleMenu<OnlineDetailsMenu>
    {
        public FriendPanel playerEntryPrefab;
        public RectTransform parent;

        private bool _menuActive = false;

        public override void OnActivate()
        {
            base.OnActivate();

            // Entries from an earlier activation are removed before new ones are added.
            foreach (Transform child in parent)
            {
                // Only children carrying a FriendPanel are destroyed, so other layout objects
                // under parent stay; Destroy is deferred, so they remain children until the end of
                // the frame.
                if (child.GetComponent<FriendPanel>() != null)
                    Destroy(child.gameObject);
            }

            // Human players for whom GetPlayerCharacter returns null get no entry.
            var roomPlayers = GameManagers.Room.FindPlayers(p => p.IsHuman());

            for (int i = 0; i < roomPlayers.Count; i++)
            {
                var character = GameManagers.Characters.GetPlayerCharacter(roomPlayers[i]);
                if (character != null)
                {
                    var entry = Instantiate(playerEntryPrefab, parent);
                    entry.avatarImage.sprite = character.Parameters.portrait;
                    entry.personaName.text = LocalizationManager.Instance.TryGetLocalizedText(character.Parameters.LocalizedNameId);
                    // The name takes the room player's colour, while the status line shows the
                    // room player's own name.
                    entry.personaName.color = character.RoomPlayer.Description.color;
                    entry.status.text = character.RoomPlayer.Description.name;
                }
            }
        }
    }
}
