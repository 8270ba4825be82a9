using System.Collections.Generic;
using System.Linq;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A Survival match typed into the console of the game started as the start program starts it, the player readying with a button.</summary>
    public class SurvivalTests : GameAtMenu
    {
        private static SurvivalMode _Mode => (SurvivalMode)GameManagers.Match.Mode;

        /// <summary>The mode selected from the menu, and the player, shown in the survival lobby, readies to play.</summary>
        private static void _Play()
        {
            _Play("@Play", "@Survival");
            Assert.True(Host.RunUntil(() => GameManagers.Match != null && _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
            PlayerInput.Press("UIPlayerSubmit");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 20));
        }

        /// <summary>The hero cards' persistent survival value of that key, added up.</summary>
        private static int _CardsValue(string key)
            => GameManagers.Inventory.GetUserItems().GetItems<ItemAvatarCard>().Sum(card => card.GetPersistentValue(key));

        /// <summary>The shards the player owns (the match's loot).</summary>
        private static int _Shards()
            => GameManagers.Inventory.GetUserItems().GetItem(GameManagers.Inventory.Database.GetItemInfo("Item_Shards"))?.count ?? 0;

        [Fact]
        public void AMatchWonIsLootedReportedAndRecordedOnTheHeroCardAndTheLobbyComesBack()
        {
            _Play();
            Assert.True(GameState<GameStateMatch>.IsActive);

            GameHost.TypeLine("EndGame True");
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            Assert.Equal(MatchManager.State.END, _State);
            Assert.Equal(MatchMode.MatchResult.HERO_WIN, _Mode.Result);
            Assert.Equal(1, _CardsValue(ItemAvatarCard.c_Survival_MatchesPlayed));
            Assert.Equal(1, _CardsValue(ItemAvatarCard.c_Survival_Wins));
            Assert.True(_CardsValue(ItemAvatarCard.c_Survival_LongestTime) >= 3000);
            Assert.Equal(10, _Shards());
            Host.RunSeconds(5f);
            var entries = Menu<SurvivalReportMenu>.Instance.feedParent.GetComponentsInChildren<KillFeedEntry>().Select(e => e.playerName.text + " " + e.killerName.text).ToList();
            Assert.Contains(entries, e => e.StartsWith("Time Survived 50:0"));

            _LeaveReportAndClaimLoot();
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
            _AssertStateChanges("NONE to SETUP", "SETUP to LOAD", "LOAD to INIT", "INIT to WAIT", "WAIT to READY", "READY to COUNTDOWN", "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to WAIT");
        }

        /// <summary>Back out of the report; the loot cutscene's chest is opened, then the loot claimed.</summary>
        private static void _LeaveReportAndClaimLoot()
        {
            PlayerInput.Press("UIGlobalBack");
            Host.RunSeconds(3f);
            Assert.True(PlayerInput.Click("OpenChest"));
            Host.RunSeconds(3f);
            Assert.True(PlayerInput.Click("OpenChest"));
        }

        [Fact]
        public void AMatchLostIsLootedAndCountedButNotAWin()
        {
            _Play();
            GameHost.TypeLine("EndGame False");
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, _Mode.Result);
            Assert.Equal(1, _CardsValue(ItemAvatarCard.c_Survival_MatchesPlayed));
            Assert.Equal(0, _CardsValue(ItemAvatarCard.c_Survival_Wins));
            Assert.Equal(10, _Shards());

            _LeaveReportAndClaimLoot();
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
        }

        [Fact]
        public void ARestartCountsAMatchButNoWinNorLootAndResetTipsClearsTheClearedHints()
        {
            _Play();
            _Mode.ClearHint(3);
            GameHost.TypeLine("ResetTips");
            Assert.Equal(0, _Mode.GetClearedHintsCount());

            GameHost.TypeLine("RestartGame");
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            Assert.Equal(MatchMode.MatchResult.NONE, _Mode.Result);
            Assert.Equal(1, _CardsValue(ItemAvatarCard.c_Survival_MatchesPlayed));
            Assert.Equal(0, _CardsValue(ItemAvatarCard.c_Survival_Wins));
            Assert.Equal(0, _Shards());

            PlayerInput.Press("UIGlobalBack");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
            Assert.Empty(PlayerEntity.allHeroPlayers);
        }

        [Fact]
        public void TheIdleHeroIsHurtByTheMonstersUntilTheMatchIsLost()
        {
            _Play();
            AvatarState hero = PlayerEntity.allHeroPlayers.Single().AvatarState;
            float life = hero.HitPoints;
            // The director's timed rule spawns the monsters, which walk to the hero and strike it.
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<Minion>().Length >= 2, 60 * 15));
            Assert.True(Host.RunUntil(() => hero.HitPoints < life, 60 * 30));
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60 * 300));
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, _Mode.Result);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ATotemOpensItsMenuAndAtSixtyMinutesTheFrostbiteBitesTheHeroUntilTheMatchIsLost()
        {
            _Play();
            // The monsters stand where they spawn, 25 m away.
            GameHost.TypeLine("SetMinionParamFloat MinionParameters_Melee speed 0");
            AvatarState hero = PlayerEntity.allHeroPlayers.Single().AvatarState;
            // The hero walks a second to the toll totem ahead and uses it.
            PlayerInput.Handle("!VikingVeritcal3RDP=1");
            Host.RunSeconds(1f);
            PlayerInput.Handle("!VikingVeritcal3RDP=0");
            PlayerInput.Press("VikingInteract3RDP");
            Assert.True(Host.RunUntil(() => Menu<TotemInteractionMenu>.IsOpen(), 60));
            Assert.Equal("10", Menu<TotemInteractionMenu>.Instance.tollButtonCostText.text);
            PlayerInput.Press("UIGlobalBack");
            Assert.True(Host.RunUntil(() => !Menu<TotemInteractionMenu>.IsOpen(), 60));

            // The hour is run in quarter-second frames.
            float frame = Host.FrameDeltaTime;
            Host.FrameDeltaTime = 0.25f;
            try
            {
                Host.RunSeconds(3590f);
                Assert.Equal(MatchManager.State.PLAY, _State);
                Assert.True(hero.HitPoints > 0f);
                Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 4 * 60));
            }
            finally
            {
                Host.FrameDeltaTime = frame;
            }
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, _Mode.Result);
            Assert.Equal(AvatarState.State.Dead, hero.CurrentState);
            Assert.Empty(_exceptions);
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            _LeaveReportAndClaimLoot();
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
            Assert.Empty(PlayerEntity.allHeroPlayers);
        }
    }
}
