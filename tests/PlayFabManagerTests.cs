using System;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>PlayFabManager's sign-in by the news, player check and remote loot against the PlayFab stand-in, in the game as the start boots it.</summary>
    public class PlayFabManagerTests : GameAtMenu
    {
        [Fact]
        public void NewsSignInAndShowTheTitlesNews()
        {
            Assert.True(PlayerInput.Click("News"));
            WelcomeMenu welcome = Menu<WelcomeMenu>.Instance;
            Assert.True(welcome.loadingPanel.activeSelf);
            Assert.False(welcome.buttonsPanel.activeSelf);
            Assert.Equal("tournamentmenu_loading", welcome.loadingPanel.GetComponentInChildren<TMPro.TMP_Text>().text);
            // The stand-in Steam user's ticket signs in: the welcome screen's buttons, not the network failure.
            Assert.True(Host.RunUntil(() => welcome.buttonsPanel.activeSelf, 60 * 10));
            Assert.False(welcome.loadingPanel.activeSelf || welcome.networkFailPanel.activeSelf);

            _Play("", "@Announcements");
            Assert.True(Menu<NewsMenu>.Instance.IsActive);
            Assert.Equal("Valhalla opens its gates", Menu<NewsMenu>.Instance.bigTextTitle.text);
        }

        [Fact]
        public void LootGivenWhileTheNewsShowIsOpenedAtTheWelcomeScreenInTheMenusChestAndArrives()
        {
            _Play("@News", "", "@Announcements", "GiveItemLoot Shards 100", "@Back", "@Loot", "", "");
            LootCutscene chest = UnityEngine.Object.FindObjectOfType<LootCutscene>();
            Assert.True(chest.IsPlaying());

            _Play("@OpenChest", "", "", "@OpenChest", "", "", "");
            Inventory.ItemInfo shards = GameManagers.Inventory.Database.GetItemInfo("Item_Shards");
            Assert.Equal(100, GameManagers.Inventory.GetUserItems().GetItem(shards).count);
            Assert.False(chest.IsPlaying());
            Assert.Empty(_exceptions);
            // The confirmation reached the welcome screen, which the news covered: it shows its buttons, no network failure.
            Assert.True(Menu<WelcomeMenu>.IsOpen() && Menu<WelcomeMenu>.Instance.buttonsPanel.activeSelf);
        }

        [Fact]
        public void ThePlayerCheckOfAPlayerSignedInByTheNewsFindsNoLootNoTournamentAndTheServerClock()
        {
            _Play("@News", "", "PlayerCheck");
            Assert.True(Host.RunUntil(() => GameManagers.PlayFab.ServerTime > DateTime.UtcNow.AddMinutes(-1), 60));
            Assert.True(GameManagers.PlayFab.ServerTime < DateTime.UtcNow.AddMinutes(1));
            Assert.False(GameManagers.PlayFab.PendingLoot);
            // No tournament runs: the welcome screen shows none, and its button is disabled.
            WelcomeMenu welcome = Menu<WelcomeMenu>.Instance;
            Assert.True(Host.RunUntil(() => welcome.buttonsPanel.activeSelf, 60 * 10));
            Assert.Equal("menu_customgame_empty", welcome.tournamentTitle.text);
            Assert.False(welcome.tournamentButton.interactable);
        }
    }
}
