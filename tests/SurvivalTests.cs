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

        /// <summary>The survival lobby is back, the hero gone (as every test leaves the game).</summary>
        private static void _AssertBackInTheLobby()
            => Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen() && PlayerEntity.allHeroPlayers.Count == 0, 60 * 20));

        /// <summary>The hero cards' persistent survival value of that key, added up.</summary>
        private static int _CardsValue(string key)
            => GameManagers.Inventory.GetUserItems().GetItems<ItemAvatarCard>().Sum(card => card.GetPersistentValue(key));

        [Fact]
        public void AMatchWonIsLootedReportedAndRecordedOnTheHeroCardAndTheLobbyComesBack()
        {
            _PlaySurvival();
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
            _AssertBackInTheLobby();
            _AssertStateChanges("NONE to SETUP", "SETUP to LOAD", "LOAD to INIT", "INIT to WAIT", "WAIT to READY", "READY to COUNTDOWN", "COUNTDOWN to PLAY", "PLAY to END", "END to RESET", "RESET to WAIT");
        }

        /// <summary>Back out of the report; the loot cutscene's chest is opened, then the loot claimed.</summary>
        private static void _LeaveReportAndClaimLoot() => _Play("!UIGlobalBack", "", "", "@OpenChest", "", "", "@OpenChest");

        [Fact]
        public void ARestartCountsAMatchButNoWinNorLootAndResetTipsClearsTheClearedHints()
        {
            _PlaySurvival();
            // Walking clears the movement hint.
            _Play("!VikingVeritcal3RDP=1", "!VikingVeritcal3RDP=0");
            Assert.Equal(1, _Mode.GetClearedHintsCount());
            _Play("ResetTips");
            Assert.Equal(0, _Mode.GetClearedHintsCount());

            _Play("RestartGame");
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            Assert.Equal(MatchMode.MatchResult.NONE, _Mode.Result);
            Assert.Equal(1, _CardsValue(ItemAvatarCard.c_Survival_MatchesPlayed));
            Assert.Equal(0, _CardsValue(ItemAvatarCard.c_Survival_Wins));
            Assert.Equal(0, _Shards());

            _Play("!UIGlobalBack");
            _AssertBackInTheLobby();
        }

        [Fact]
        public void TheIdleHeroIsHurtByTheMonstersUntilTheMatchIsLost()
        {
            _PlaySurvival();
            AvatarState hero = PlayerEntity.allHeroPlayers.Single().AvatarState;
            float life = hero.HitPoints;
            // The director's timed rule spawns the monsters, which walk to the hero and strike it.
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<Minion>().Length >= 2, 60 * 15));
            Assert.True(Host.RunUntil(() => hero.HitPoints < life, 60 * 30));
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.END, 60 * 300));
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, _Mode.Result);
            Assert.Equal(1, _CardsValue(ItemAvatarCard.c_Survival_MatchesPlayed));
            Assert.Equal(0, _CardsValue(ItemAvatarCard.c_Survival_Wins));
            Assert.Empty(_exceptions);
            // Lost within the loot's minimum time: back from the report leads straight to the lobby.
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            _Play("!UIGlobalBack");
            _AssertBackInTheLobby();
        }

        [Fact]
        public void AtSixtyMinutesTheFrostbiteBitesTheHeroUntilTheMatchIsLost()
        {
            _PlaySurvival();
            // The monsters stand where they spawn, 25 m away.
            GameHost.TypeLine("SetMinionParamFloat MinionParameters_Melee speed 0");
            AvatarState hero = PlayerEntity.allHeroPlayers.Single().AvatarState;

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
            _AssertBackInTheLobby();
        }

        [Fact]
        public void TheTotemsAreUsedWithTheShardsOfTheMonstersSlain()
        {
            _PlaySurvival();
            AvatarState hero = PlayerEntity.allHeroPlayers.Single().AvatarState;
            // The hero shoots the monsters coming from ahead (an arrow every two seconds, which slays one of 10 hit points);
            // each slain leaves shards, which the hero's match inventory takes (the four totems ask 21), and they hurt it.
            _Play("SetMinionParamFloat MinionParameters_Melee hitpoints 10");
            for (int shot = 0; shot < 30 && _MatchShards(hero) < 21; shot++) _Play("!VikingAttack3RDP", "");
            Assert.True(_MatchShards(hero) >= 21 && hero.HitPoints < hero.MaxHitPoints);

            // The toll totem 10 m ahead asks 10 of them; the player's submit pays.
            _Play("!VikingVeritcal3RDP=1", "!VikingVeritcal3RDP=0", "!VikingInteract3RDP");
            int held = _MatchShards(hero);
            Assert.Equal(held + " / 10", Menu<TotemInteractionMenu>.Instance.tollCurrencyAmmount.text);
            _Play("!UIPlayerSubmit");
            Assert.False(Menu<TotemInteractionMenu>.IsOpen());
            Assert.Equal(held - 10, _MatchShards(hero));

            // The life totem 30 m behind heals the hurt hero for 5.
            _Play("!VikingVeritcal3RDP=-1", "", "", "!VikingVeritcal3RDP=0", "!VikingInteract3RDP");
            float life = hero.HitPoints;
            _Play("!UIPlayerSubmit");
            Assert.True(hero.HitPoints > life);

            // The fire totem 10 m farther raises the fire's time for 5.
            _Play("!VikingVeritcal3RDP=-1", "!VikingVeritcal3RDP=0", "!VikingInteract3RDP");
            float fire = GameManagers.Match.Timer.GetCountdownTime();
            _Play("!UIPlayerSubmit");
            Assert.True(GameManagers.Match.Timer.GetCountdownTime() > fire);

            // The attributes totem 10 m farther: its menu describes the next level, which the hero reaches for 1.
            _Play("!VikingVeritcal3RDP=-1", "!VikingVeritcal3RDP=0", "!VikingInteract3RDP");
            Assert.Equal("level_up_hero_desc", Menu<TotemInteractionMenu>.Instance.levelUpDescriptionText.text);
            _Play("!UIPlayerSubmit");
            Assert.Equal(1, ((LevelUp.LevelUpCondition_Dynamic.DynamicLevelUpListener)GameManagers.LevelUp.GetLevelUpListener(hero, 0)).CurrentLevel);
            Assert.Empty(_exceptions);
            _LeaveSurvival();
        }

        [Fact]
        public void TheHeroTurnsWithTheLookAxisAndTheMonstersItsArrowsSlayAreReportedAndTheirShardsGathered()
        {
            _PlaySurvival();
            // The monsters stand where they spawn, 25 m ahead and 4.5 m to the right of the hero.
            GameHost.TypeLine("SetMinionParamFloat MinionParameters_Melee speed 0");
            HeroController hero = Object.FindObjectOfType<HeroController>();
            Assert.Equal(Vector3.forward, hero.Direction);
            _Play("!VikingLookHorizontal3RDP=0.3", "!VikingLookHorizontal3RDP=0", "", "", "");
            Assert.True(hero.Direction.x > 0f);
            Assert.InRange(Vector3.Angle(Vector3.forward, hero.Direction), 6.5f, 8.5f);
            // Its body turns that way too (the facing its aim assist reads).
            Assert.InRange(Vector3.Angle(hero.Direction, hero.transform.forward), 0f, 0.5f);
            for (int i = 0; i < 6; i++) _Play("!VikingAttack3RDP");
            Assert.Empty(_exceptions);
            // The hero walks through the shards the monsters its arrows slew dropped.
            _Play("!VikingVeritcal3RDP=1", "", "", "", "!VikingVeritcal3RDP=0");
            int shards = _MatchShards(_HumanHero.AvatarState);
            // A slain minion leaves 10.
            Assert.True(shards >= 10);
            _LeaveSurvival(report =>
            {
                Host.RunSeconds(5f);
                List<string> entries = report.feedParent.GetComponentsInChildren<KillFeedEntry>().Select(e => e.playerName.text + " " + e.killerName.text).ToList();
                Assert.Contains(entries, e => e.StartsWith("Total Monsters Slain ") && e != "Total Monsters Slain 0");
                Assert.Contains("Gold Shards Found " + shards, entries);
            });
        }

        /// <summary>The shards in the hero's match inventory.</summary>
        private static int _MatchShards(AvatarState hero)
            => hero.Inventory.GetItem(GameManagers.Inventory.Database.GetItemInfo("Item_Shards"))?.count ?? 0;

        [Fact]
        public void TheHeroPicksUpTwoDeployablesSwapsToTheFirstAndPlacesBothAheadOneAfterTheOther()
        {
            _PlaySurvival();
            // The barricade's loot site is where the hero stands, the spikes' 10 m behind.
            _Play("!VikingInteract3RDP", "!VikingVeritcal3RDP=-1", "!VikingVeritcal3RDP=0", "!VikingInteract3RDP");
            Assert.Empty(Object.FindObjectsOfType<DeployableLootSite>());
            // The spikes, picked up last, are selected; the swap selects the barricade (the HUD's selected slot shows it),
            // held deploy places it, then the spikes are selected and placed.
            Assert.Equal("Item_Spikes", _SelectedDeployable());
            _Play("!VikingSwap3RDP");
            Assert.Equal("Item_Barricade", _SelectedDeployable());
            _Play("!VikingDeploy3RDP=1", "", "", "!VikingDeploy3RDP=0");
            Vector3 hero = PlayerEntity.allHeroPlayers.Single().AvatarState.transform.position;
            Actor deployed = Object.FindObjectsOfType<Actor>().Single(a => a.name.StartsWith("Barricade"));
            Assert.InRange(Vector3.Distance(hero, deployed.transform.position), 2f, 3.5f);
            Assert.Equal("Item_Spikes", _SelectedDeployable());
            _Play("!VikingDeploy3RDP=1", "", "", "!VikingDeploy3RDP=0");
            Assert.Single(Object.FindObjectsOfType<Actor>(), a => a.name.StartsWith("Spikes"));
            // Nothing is left to select, and the placement bar is gone.
            Assert.Null(_SelectedDeployable());
            Assert.Empty(Object.FindObjectsOfType<UIDeployableTooltip>());
            Assert.Empty(_exceptions);
            _LeaveSurvival();
        }

        /// <summary>The icon of the deployable the HUD shows selected (none: null).</summary>
        private static string _SelectedDeployable()
            => Object.FindObjectOfType<WidgetDeployableInventory>().activeParent.GetComponentInChildren<WidgetDeployableItem>()?.itemIcon.sprite.name;
    }
}
