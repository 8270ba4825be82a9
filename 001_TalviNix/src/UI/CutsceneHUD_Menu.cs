/*
 * Shows the name plate for one side of a cutscene HUD. Setup picks the boss or hero panel from the
 * faction, hides the other, writes the name and tints the TextMeshPro label. Both name setters go
 * through one private SetText, which either writes the string as it is or treats it as a
 * localization id for a LocalizedText component on the label.
 */
using TalviNix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalviNix.UI
{
    public class CutsceneHUD_Menu : SimpleMenu<CutsceneHUD_Menu>
    {

        [Header("References")]
        public Text playerNameViking;
        public Text playerNameBoss;

        public TextMeshProUGUI playerNameVikingTPro;
        public TextMeshProUGUI playerNameBossTPro;

        public GameObject vikingParentPanel;
        public GameObject bossParentPanel;

        private LocalizedText _vikNameLoc;
        private LocalizedText _bossNameLoc;

        /// <summary>
        /// Factions other than BOSS and HERO match no case, so neither panel is toggled and no name
        /// is set. Only the TextMeshPro labels are written and tinted; the legacy Text fields are
        /// not touched here.
        /// </summary>
        public void Setup(PlayerFaction faction, string playerName, Color color, bool tryLocalization)
        {
            switch (faction)
            {
                case PlayerFaction.BOSS:
                    vikingParentPanel.gameObject.SetActive(false);
                    bossParentPanel.gameObject.SetActive(true);

                    SetBossName(playerName, tryLocalization);

                    playerNameBossTPro.color = color;
                    break;
                case PlayerFaction.HERO:
                    vikingParentPanel.gameObject.SetActive(true);
                    bossParentPanel.gameObject.SetActive(false);

                    SetVikingName(playerName, tryLocalization);

                    playerNameVikingTPro.color = color;
                    break;
            }
        }

        public void SetVikingName(string text, bool localised = false)
        {
            SetText(text, playerNameVikingTPro, _vikNameLoc, localised);
        }

        public void SetBossName(string text, bool localised = false)
        {
            SetText(text, playerNameBossTPro, _bossNameLoc, localised);
        }

        /// <summary>
        /// Returns early when the label is missing. An empty or null string clears the label first,
        /// then still falls through to the chosen branch. When localising, the passed component is
        /// used if given, otherwise one is looked up on the label. Without one, the string is shown
        /// raw instead of as an id.
        /// </summary>
        private void SetText(string textString, TextMeshProUGUI text,
            LocalizedText localizedText, bool tryToLocalise)
        {
            if (text == null)
                return;

            if (string.IsNullOrEmpty(textString))
            {
                text.text = string.Empty;
            }

            if (tryToLocalise)
            {
                if (localizedText == null)
                    localizedText = text.GetComponent<LocalizedText>();

                if (localizedText == null)
                {
                    text.text = textString;
                    return;
                }

                localizedText.localizedStringID = textString;
                localizedText.Localize();
            }
            else
            {
                text.text = textString;
            }
        }
    }
}
