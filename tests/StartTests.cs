/*
 * Tests that start the game at its menu, type lines into its console through the inherited _Type,
 * and check what the commands change in the inventory, progression and achievements, and what they
 * print to _log. Item counts are read through _Owned, which looks an item up by name in the
 * inventory database and counts the user's copies of it. The last test skips the console: it
 * queues a bundle load and runs host frames until the asset has loaded.
 */
using System.Collections.Generic;
using TalviNix.Assets;
using TalviNix.DevCon;
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The game started as the start program starts it, and lines typed into its console.</summary>
    public class StartTests : GameAtMenu
    {
        /// <summary>
        /// Reads 0 for an item the user holds none of, because a missing entry gives null and ??
        /// turns that into 0.
        /// </summary>
        private static int _Owned(string itemName)
        {
            ItemInfo info = GameManagers.Inventory.Database.GetItemInfo(itemName);
            return GameManagers.Inventory.GetUserItems().GetItem(info)?.count ?? 0;
        }

        [Fact]
        public void AnItemGivenByNameOrByIdIsOwnedAndReportedOnTheConsoleClearedBefore()
        {
            // The item given by id is checked by name below: id 201 comes back as Item_RedCape.
            _Type("Clear", "GiveItem Shards 5", "GiveItemId 201 1");

            Assert.Equal(5, _Owned("Item_Shards"));
            Assert.Equal(1, _Owned("Item_RedCape"));
            Assert.Contains("Added item: Item_RedCape (quantity: 1)", _log);
            Assert.Contains("Added item: Item_Shards (quantity: 5)", _log);
            Assert.Contains("Added item: Item_Shards (quantity: 5)", DevConsole.Instance.consoleText.text);
        }

        [Fact]
        public void TheInventoryIsListedAndCleared()
        {
            _Type("GiveItem Shards 5", "InventoryList");
            Assert.Contains("Item_Shards (TalviNix.Inventory.ShardsInfo) (q: 5)", _log);
            Assert.Contains("Item_Survival (TalviNix.Inventory.GameModeInfo) (q: 1)", _log);

            // The log is emptied after the clear and before the second listing, so the
            // DoesNotContain below sees only what that listing printed.
            _Type("InventoryClear");
            _log.Clear();
            _Type("InventoryList");
            Assert.Equal(0, _Owned("Item_Shards"));
            Assert.DoesNotContain(_log, m => m.StartsWith("Item_Shards"));
        }

        [Fact]
        public void TheProgressionCommandsSetTheAvatarsItemsAndBuyFavorAndProgressionClearUndoesThem()
        {
            // The two config lines set slot 1 of each faction. The two give lines leave the user
            // with shards, and then favor bought with some of them.
            _Type("SetHeroItems 1 200,201", "SetBossItems 1 200", "GiveItem Shards 100", "GiveGodFavor 2 10");
            Assert.Equal(new[] { 200, 201 }, ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, 1).elementIds);
            Assert.Equal(new[] { 200 }, ProgressionManager.GetCurrentConfig(PlayerFaction.BOSS, 1).elementIds);
            // 100 shards given, less 10 for the favor of god 2, leaves 90.
            Assert.Equal(90, _Owned("Item_Shards"));
            Assert.Contains("New favor: 10", _log);

            _Type("ProgressionClear");
            Assert.Empty(ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, 1).elementIds);
            Assert.Empty(ProgressionManager.GetCurrentConfig(PlayerFaction.BOSS, 1).elementIds);
            Assert.Equal(0, GameManagers.Progression.Gods.GetGodProgress(2).favor);
        }

        [Fact]
        public void AnAchievementUnlocksOnceUntilTheAchievementsAreReset()
        {
            // The second trigger of the same id adds no second unlock line, and the unknown id
            // logs nothing at all.
            _Type("TriggerAchiev ACH_FIRST_VICTORY", "TriggerAchiev ACH_FIRST_VICTORY", "TriggerAchiev ACH_NONE");
            Assert.Single(_log, "[Achievements] Unlocked ACH_FIRST_VICTORY");
            Assert.True(GameManagers.Platform.Achievements.GetAchievement("ACH_FIRST_VICTORY").unlocked);
            Assert.DoesNotContain(_log, m => m.Contains("ACH_NONE"));

            // The log is not cleared after the reset, so unlocking again makes two unlock lines in
            // it.
            _Type("ResetAchiev");
            Assert.False(GameManagers.Platform.Achievements.GetAchievement("ACH_FIRST_VICTORY").unlocked);
            _Type("TriggerAchiev ACH_FIRST_VICTORY");
            Assert.Equal(2, _log.FindAll(m => m == "[Achievements] Unlocked ACH_FIRST_VICTORY").Count);
        }

        [Fact]
        public void AnUnknownCommandOrAWrongArgumentIsNotRunButWarnedOfAndCommandsListsTheCommands()
        {
            // A missing argument prints the command's usage, and a word where a number is expected
            // prints a conversion error. Neither line runs, so no shards are owned.
            _Type("Nonsense", "GiveItem Shards", "GiveItem Shards many");
            Assert.Contains("Unknown command!", _log);
            Assert.Contains(_log, m => m.StartsWith("Command usage: GiveItem"));
            Assert.Contains("Console: argument conversion error for many", _log);
            Assert.Equal(0, _Owned("Item_Shards"));

            _Type("Commands");
            // Matched as printed, spacing included: the command name, then each parameter's name
            // and type.
            Assert.Contains("GiveItem  name (System.String)   quantity (System.Int32)  ", _log);
            Assert.Contains("InventoryList ", _log);
        }

        [Fact]
        public void AQueuedBundleLoadIsPendingUntilItsAssetHasLoaded()
        {
            var pickup = new PackedAsset { asset = new PackedAssetName { name = "ShardsPickup", package = "modes/survival_pickups" } };
            // Load is called with null arguments. The job is still pending one frame later, so the
            // load takes more than one frame, and the queue is empty again once IsLoaded is true.
            pickup.Load(null, null);
            Assert.True(AssetManager.HasPendingJobs());
            Host.RunFrames(1);
            Assert.True(AssetManager.HasPendingJobs());
            Assert.True(Host.RunUntil(() => pickup.IsLoaded, 600));
            Assert.False(AssetManager.HasPendingJobs());
        }
    }
}
