using System.Collections.Generic;
using TalviNix.DevCon;
using TalviNix.Inventory;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The game started as the start program starts it, and lines typed into its console.</summary>
    public class StartTests : GameAtMenu
    {
        private static int _Owned(string itemName)
        {
            ItemInfo info = GameManagers.Inventory.Database.GetItemInfo(itemName);
            return GameManagers.Inventory.GetUserItems().GetItem(info)?.count ?? 0;
        }

        [Fact]
        public void BootReachesTheMenuAndATypedCommandRuns()
        {
            GameHost.TypeLine("GiveItem Shards 5");

            Assert.Equal(5, _Owned("Item_Shards"));
            Assert.Contains("Added item: Item_Shards (quantity: 5)", _log);
        }

        [Fact]
        public void ACommandWithAnArgumentMissingOrNotConvertingIsNotRun()
        {
            GameHost.TypeLine("GiveItem Shards");
            GameHost.TypeLine("GiveItem Shards many");

            Assert.Equal(0, _Owned("Item_Shards"));
            Assert.Contains(_log, m => m.StartsWith("Command usage: GiveItem"));
            Assert.Contains("Console: argument conversion error for many", _log);
        }

        [Fact]
        public void TheConsoleShowsTheMessagesLoggedAfterItWasCleared()
        {
            GameHost.TypeLine("Clear");
            GameHost.TypeLine("GiveItem Shards 5");

            Assert.Contains("Added item: Item_Shards (quantity: 5)", DevConsole.Instance.consoleText.text);
        }

        [Fact]
        public void GodFavorIsBoughtWithShardsAndReported()
        {
            GameHost.TypeLine("GiveItem Shards 100");
            GameHost.TypeLine("GiveGodFavor 2 10");

            Assert.Equal(90, _Owned("Item_Shards"));
            Assert.Contains("New favor: 10", _log);
        }
    }
}
