/*
 * Shows online or local play options, reflects the host privacy settings, and hides mode buttons
 * for modes the user does not own. The static Show(bool) records the mode before showing, and
 * OnActivate reads it to pick the title and the option panel. OnLocal starts a local game: it uses
 * the chosen mode's item and fades in the loading screen, passing room creation as the fade's
 * callback.
 */
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.UI;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public class PlayMenu : SimpleMenu<PlayMenu>
    {
        [HeaderAttribute("References")]
        public LocalizedText titleText;
        public GameObject onlinePlayOptions;
        public GameObject localPlayOptions;
        public GameObject privacyCheckmark;
        public GameObject privacySettingsButton;
        public RegionCodesConfig codesConfig;
        public Text regionButtonText;


        //========================================
        //Parameters
        [HeaderAttribute("Parameters")]
        public Image lockedImage;
        public Sprite privacyOnSprite;
        public Sprite privacyOffSprite;
        public ModeButton[] modeButtons;

        /// <summary>
        /// Static, so Show(bool) can set it before an instance activates; it keeps its value until
        /// the next Show(bool) call.
        /// </summary>
        private static bool _onlineMode;

        [System.Serializable]
        public class ModeButton
        {
            public GameObject button;
            public GameModeInfo modeInfo;
        }

        public string onlineTextTag = "menu_online_title";
        public string localTextTag = "menu_local_title";

        //========================================

        public static bool PrivateHost
        {
            get
            {
                // Private only when privacy is on and a key is set; a key below zero counts as no
                // key.
                return PlatformManager.Instance.GameSettings.usePrivacy.Value && PlatformManager.Instance.GameSettings.hostPrivacyKey.Value >= 0;
            }
        }

        //====================================
        //overrides
        public override void OnActivate()
        {
            base.OnActivate();

            titleText.SetLocalizedId(_onlineMode ? onlineTextTag : localTextTag);

            lockedImage.sprite = PrivateHost ? privacyOnSprite : privacyOffSprite;
            // The checkmark shows whenever a key is set, even with usePrivacy off, while the lock
            // sprite also needs usePrivacy.
            privacyCheckmark.SetActive(PlatformManager.Instance.GameSettings.hostPrivacyKey.Value >= 0);

            onlinePlayOptions.SetActive(_onlineMode);
            localPlayOptions.SetActive(!_onlineMode);

            // This loop only hides buttons; a button hidden on one activation is not shown again
            // here if the mode is later owned.
            for (int i = 0; i < modeButtons.Length; i++)
            {
                if (GameManagers.Inventory.GetUserItems().GetItem(modeButtons[i].modeInfo) == null)
                {
                    modeButtons[i].button.SetActive(false);
                }
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        //========================================
        public static void Show(bool onlineMode)
        {
            _onlineMode = onlineMode;
            Show();
        }

        //========================================
        public void OnLocal(int modeIndex)
        {
            // Ignored while the lobby state is active.
            if (GameState<GameStateLobby>.IsActive)
            {
                return;
            }

            // modeIndex must be a valid index into modeButtons; a button with no modeInfo or an
            // unowned mode does nothing.
            ModeButton button = modeButtons[modeIndex];
            if (button.modeInfo)
            {
                Item item = GameManagers.Inventory.GetUserItems().GetItem(button.modeInfo);
                if (item != null)
                {
                    // The item is used first, and Hide is called right after starting the fade
                    // without waiting for its callback.
                    item.Use();
                    FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null, () =>
                    {
                        GameManagers.Room.CreateGame();
                        VideoManager.Instance.LoadingScreenContent = null;
                    });

                    Hide();
                }
            }
        }
    }
}
