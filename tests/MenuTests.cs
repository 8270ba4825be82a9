using System.Linq;
using TalviNix.Start;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The main menu's buttons and the screens they open, played through the start's lines.</summary>
    public class MenuTests : GameAtMenu
    {

        private static GameSettings _Settings => PlatformManager.Instance.GameSettings;

        private static string _Text(string name)
            => Object.FindObjectsOfType<TMP_Text>().Last(t => t.name == name).text;

        [Fact]
        public void TheSecretCodeScreenOffersNoSubmitForAnEmptyCode()
        {
            _Play("@Secret");
            Assert.True(Menu<SecretCodeMenu>.Instance.IsActive);
            // The game refuses the empty code: its submit button is greyed.
            Assert.False(Menu<SecretCodeMenu>.Instance.submitButton.interactable);
        }

        [Fact]
        public void ThePlayMenusModeButtonLaunchesThatLocalMode()
        {
            _Play("@Play");
            Assert.True(Menu<PlayMenu>.IsOpen());
            // The game opens it as PlayMenu.Show(false): the local modes only.
            Assert.DoesNotContain(Menu<PlayMenu>.Instance.GetComponentsInChildren<Button>(), b => b.name.Contains("Online"));

            _Play("@Survival", "", "");

            Assert.True(Game.GameState<GameStateModeLaunch>.IsActive || Game.GameState<GameStateMatch>.IsActive);
            Assert.Contains(_log, m => m.StartsWith("[Match] Changing state from SETUP to LOAD"));
            // Left from the survival lobby's pause, as a player leaves it.
            Assert.True(Host.RunUntil(() => Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
        }

        [Fact]
        public void SettingsChangedOnTheirScreensReachTheGameAndBackClosesEach()
        {
            // At start the menu scene's mixer has the stored volume, full: 0 dB.
            Assert.True(Object.FindObjectOfType<SceneSounds>().masterMixer.GetFloat("soundVolume", out float stored));
            Assert.Equal(0f, stored, 3);

            _Play("@Settings", "@Settings", "@Audio", "@MasterVolume=0.4", "!UIGlobalBack", "@Audio");
            Assert.Equal(0.4f, _Settings.soundVolume.Value);
            Assert.Equal(0.4f, Object.FindObjectsOfType<Slider>().Single(s => s.name == "MasterVolume").value);
            // The sound manager sets it on the menu scene's mixer, in decibels.
            Assert.True(Object.FindObjectOfType<SceneSounds>().masterMixer.GetFloat("soundVolume", out float decibels));
            Assert.Equal(Mathf.Log10(0.4f) * 20f, decibels, 3);

            _Play("!UIGlobalBack", "@Video", "@Gamma=150", "@Fullscreen", "@Apply", "!UIGlobalBack");
            Assert.Equal(1.5f, _Settings.gamma.Value);
            Assert.False(Screen.fullScreen);

            _Play("@Privacy", "@Digit0Up", "@Digit1Up", "@Confirm");
            Assert.Equal(11, _Settings.hostPrivacyKey.Value);
            Assert.False(Menu<GamePrivacyMenu>.IsOpen());

            _Play("@Region", "@EU - Europe");
            Assert.Equal("eu", _Settings.regionCode.Value);
            Assert.False(Menu<RegionSelectMenu>.IsOpen());

            _Play("!UIGlobalBack");
            Assert.False(Menu<SettingsMenu>.IsOpen());
            Assert.True(Menu<MainMenuPauseMenu>.Instance.IsActive);
        }

        [Fact]
        public void HelpTurnsItsPagesAndOpensACategoryAndCreditsShowTheirText()
        {
            _Play("@Settings", "@Help");
            Assert.Equal("1 / 2", _Text("PageIndex"));
            _Play("@NextPage");
            Assert.Equal("2 / 2", _Text("PageIndex"));
            Assert.StartsWith("Boss:", Menu<HelpMenu>.Instance.menuTabs[1].GetComponent<Utils.GrandTextMesh>().textOutput.text);

            _Play("@Attack");
            Assert.True(Menu<HelpMenuVikingsAttack>.Instance.IsActive);
            _Play("!UIGlobalBack");
            Assert.Null(Menu<HelpMenuVikingsAttack>.Instance);
            Assert.True(Menu<HelpMenu>.Instance.IsActive);

            _Play("@Back", "@Credits");
            Assert.Contains("Thank you for playing", Menu<CreditsMenu>.Instance.grandText.textOutput.text);
            _Play("@Back");
            Assert.False(Menu<CreditsMenu>.IsOpen());
        }

        [Fact]
        public void BackAtTheMainMenuAsksToQuitAndTheConfirmQuits()
        {
            _Play("!UIGlobalBack");
            Assert.True(Menu<QuitPromptMenu>.Instance.IsActive);
            Assert.True(Menu<MainMenu>.IsOpen());
            // The prompt covers the main menu: a click reaches none of its buttons.
            Assert.False(PlayerInput.Click("Play"));
            Assert.False(Menu<PlayMenu>.IsOpen());

            _Play("!UIGlobalBack");
            Assert.True(Menu<MainMenu>.Instance.IsActive);
            Assert.False(Host.QuitRequested);

            _Play("@Quit", "@Confirm");
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void TheStreamerScreensPrefixFieldSetsTheChatCommandsPrefix()
        {
            _Play("@Streamer", "@Prefix", "\"?");
            Assert.Equal("?", _Settings.twitchCommandPrefix.Value);
        }

        [Fact]
        public void ATypedSecretCodeReachesTheGamesCheck()
        {
            _Play("@Secret", "@EnterCode", "\"ravens");
            Assert.Equal("RAVENS", Menu<SecretCodeMenu>.Instance.SecretCode);

            _Play("@Submit");
            // Not signed in: the game's check gets no response from PlayFab.
            Assert.Equal("network_message_networkdown", _Text("Message"));
        }

        [Fact]
        public void OnAPadWithNoPlatformKeyboardTheSecretCodeIsTypedInTheGamesField()
        {
            // A pad used last: the platform's keyboard is tried first; Steam is not running, so the game's own field opens.
            _Play("!Plug", "@Secret", "!Pad Button South", "@EnterCode", "\"ravens");
            Assert.Equal("RAVENS", Menu<SecretCodeMenu>.Instance.SecretCode);
        }

        [Fact]
        public void CustomizationOpensTheInventoryForTheHeroAndTheBossAppliesAnOwnedCosmeticAndReturns()
        {
            _Play("GiveItemId 200 1", "@CustomizeViking", "");
            Assert.True(Menu<InventoryMenu>.Instance.IsActive);
            Assert.Equal(PlayerFaction.HERO, Progression.ProgressionManager.CurrentFaction);
            // The given helmet is new: its button shows the flag.
            Assert.True(Object.FindObjectsOfType<Progression.SelectableElementHelper>().Last(e => e.name == "progress_element_hornedhelmet").newItemFlag.activeSelf);

            _Play("@progress_category_helmets", "@progress_element_hornedhelmet", "@Apply");
            Assert.Contains(1, Progression.ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, 2).elementIds);

            _Play("!UIGlobalBack", "");
            Assert.False(Menu<InventoryMenu>.IsOpen());
            Assert.True(Menu<MainMenu>.Instance.IsActive);

            _Play("@CustomizeBoss", "");
            Assert.Equal(PlayerFaction.BOSS, Progression.ProgressionManager.CurrentFaction);
            // The boss's horns are not owned: selecting them offers no Apply, and Unlock wants the shards they cost.
            _Play("@progress_element_trollhorns");
            Assert.False(PlayerInput.Click("Apply"));
            Assert.False(PlayerInput.Click("Unlock"));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void AfterProgressionClearCustomizationOpensForTheHeroItPicks()
        {
            _Play("ProgressionClear", "@CustomizeViking", "");
            // The game picks the archer (her helmets and capes) or the hunter (avatar type 1, helmets only): the tabs show its categories.
            string[] tabs = Menu<InventoryMenu>.Instance.GetComponentsInChildren<Text>().Where(t => t.name == "Name").Select(t => t.text).ToArray();
            Assert.Equal(Progression.ProgressionManager.CurrentAvatarType == 1 ? new[] { "progress_category_helmets" }
                : new[] { "progress_category_helmets", "progress_category_capes" }, tabs);
        }

        [Fact]
        public void AfterInventoryClearThePlayMenuShowsTheSeededModes()
        {
            _Play("InventoryClear", "@Play");
            Assert.True(Menu<PlayMenu>.IsOpen());
            Assert.Contains(Menu<PlayMenu>.Instance.GetComponentsInChildren<Button>(), b => b.name == "Survival" && b.IsInteractable());
        }
    }
}
