/*
 * Shows the details of the boss chosen in one lobby boss slot. The static Show stores that slot in
 * a static field and opens the menu. OnActivate fills the texts and icon from the boss's
 * BossParameters and hides the slot's own navigable panel. OnDeactivate shows that panel again.
 * The left and right buttons pass a step to the slot panel's OnValueChange callback, so the boss
 * is still cycled through the slot.
 */
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class BossInfoMenu : SimpleMenu<BossInfoMenu>
    {
        public static void Show(LobbyBossPlayerSlot lobbyBossSlot)
        {
            // Does nothing while the menu is already open, so a second call cannot switch the
            // attached slot under a visible panel.
            if (lobbyBossSlot == null || lobbyBossSlot.Player == null || (Instance != null && Instance.IsActive))
            {
                return;
            }
            _attachedSlot = lobbyBossSlot;
            SimpleMenu<BossInfoMenu>.Show();
        }

        /// <summary>
        /// Static because the static Show sets it before the menu instance is activated. It stays
        /// set after the menu hides.
        /// </summary>
        static LobbyBossPlayerSlot _attachedSlot;

        [Header("Texts")]
        public LocalizedText bossName;
        public LocalizedText bossDescription;
        public LocalizedText primaryAttack;
        public LocalizedText secondaryAttack;
        public LocalizedText rageAttack;
        public LocalizedText pimaryGadget;
        public LocalizedText secondaryGadget;
        public LocalizedText hazardGadget;

        [Space]
        public string localeHazardTag = "lobby_boss_generic_hazards";
        public string localeDispelTag = "lobby_boss_generic_dispel";

        [Header("References")]
        [Space]
        public Image bossIcon;
        public CanvasGroup cvsGroup;
        public GlyphInputModeOverride bossGlyphsOverride;

        protected override void Awake()
        {
            base.Awake();
            // Falls back to the CanvasGroup on this object when none is assigned in the inspector.
            if (cvsGroup == null)
            {
                cvsGroup = GetComponent<CanvasGroup>();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RefreshCharacter();
            if (_attachedSlot != null)
            {
                // Hides the slot's own panel while this menu covers it.
                _attachedSlot.NavigablePanel.Visible = false;
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // The panel comes back only if the slot still has a player.
            if (_attachedSlot != null && _attachedSlot.Player != null)
            {
                _attachedSlot.NavigablePanel.Visible = true;
            }
        }

        public void RefreshCharacter()
        {
            // Closes the menu when the slot has lost its player, or when the avatar's parameters
            // are not BossParameters (the `as` cast gives null).
            if (_attachedSlot == null || _attachedSlot.Player == null)
            {
                Hide();
                return;
            }

            var pC = GameManagers.Characters.GetPlayerCharacter(_attachedSlot.Player);
            var bossParameters = GameManagers.Avatars.GetParameters(PlayerFaction.BOSS, pC.Description.avatarId) as BossParameters;
            if (bossParameters == null)
            {
                Hide();
                return;
            }

            // interactions
            if (_attachedSlot.InputPlayer != null && _attachedSlot.Player.IsHuman())
            {
                bossGlyphsOverride.SetPlayer(_attachedSlot.InputPlayer);
                if (_attachedSlot.InputPlayer.controllers.hasMouse)
                {
                    cvsGroup.interactable = true;
                    cvsGroup.blocksRaycasts = true;
                }
                else
                {
                    cvsGroup.interactable = false;
                    cvsGroup.blocksRaycasts = false;
                }
            }
            else
            {
                bossGlyphsOverride.Hide();
                // bots case
                if (_attachedSlot.Player.IsBot() && GameManagers.Match.IsMaster() && !GameManagers.Mimics.MimicsEnabled)
                {
                    cvsGroup.interactable = true;
                    cvsGroup.blocksRaycasts = true;
                }
                else
                {
                    cvsGroup.interactable = false;
                    cvsGroup.blocksRaycasts = false;
                }
            }

            // texts
            SetLocalisedText(bossName, bossParameters.nameTextId);
            SetLocalisedText(bossDescription, bossParameters.descriptionTextId);
            SetLocalisedText(primaryAttack, bossParameters.primaryTextId);
            SetLocalisedText(secondaryAttack, bossParameters.secondaryTextId);
            SetLocalisedText(rageAttack, bossParameters.rageTextId);

            // The dispel and hazard lines use the fixed inspector tags, which are the same for
            // every boss. Only the secondary gadget text comes from the boss's regenTextId.
            SetLocalisedText(pimaryGadget, localeDispelTag);
            SetLocalisedText(hazardGadget, localeHazardTag);
            SetLocalisedText(secondaryGadget, bossParameters.regenTextId);
            
            bossIcon.sprite = bossParameters.lobbyBossIcon;
        }

        private void SetLocalisedText(LocalizedText text, string id)
        {
            // The ID must be set before Localize so the text resolves the new string.
            text.localizedStringID = id;
            text.Localize();
        }

        public void OnBtnLeft()
        {
            if (_attachedSlot && _attachedSlot.NavigablePanel.OnValueChange != null)
            {
                // Passes -1 as the second argument; OnBtnRight passes 1.
                _attachedSlot.NavigablePanel.OnValueChange(0, -1);
            }
        }

        public void OnBtnRight()
        {
            if (_attachedSlot && _attachedSlot.NavigablePanel.OnValueChange != null)
            {
                _attachedSlot.NavigablePanel.OnValueChange(0, 1);
            }
        }
    }
}
