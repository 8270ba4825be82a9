using System.Collections.Generic;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The game booted as the start program boots it, at its menu, with the log it prints from then on.</summary>
    public abstract class GameAtMenu
    {
        protected readonly List<string> _log = new List<string>();
        protected readonly List<string> _exceptions = new List<string>();

        protected GameAtMenu()
        {
            Host.Boot();
            Host.LogToConsole = false;
            GameHost.Start();
            _Prepare();
            Application.logMessageReceived += (message, stack, type) =>
            {
                _log.Add(message);
                if (type == LogType.Exception) _exceptions.Add(message);
            };
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
        }

        /// <summary>Runs once the scenes are made, before the boot loads them: a test changes here what a scene holds.</summary>
        protected virtual void _Prepare()
        {
        }

        protected static MatchManager.State _State => GameManagers.Match.GetState();

        /// <summary>The match logged these state changes in this order, and refused none.</summary>
        protected void _AssertStateChanges(params string[] changes)
        {
            int at = 0;
            foreach (string change in changes)
            {
                at = _log.FindIndex(at, m => m == "[Match] Changing state from " + change);
                Assert.True(at >= 0, change);
            }
            Assert.DoesNotContain(_log, m => m.StartsWith("[Match] Invalid state change"));
        }

        /// <summary>Types each line into the game's console.</summary>
        protected static void _Type(params string[] lines)
        {
            foreach (string line in lines) GameHost.TypeLine(line);
        }

        /// <summary>Each line handed on as the start hands it (a guest's, a click, a press, a screen read or the console), one simulated second after each.</summary>
        protected static void _Play(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.LineHandler(line);
                Host.RunSeconds(1f);
            }
        }

        /// <summary>The single-player state is active and its (live) match is in SETUP.</summary>
        protected static bool _InSetup() => GameState<GameStateModeLaunch>.IsActive && GameManagers.Match is LocalMatchManager match
            && match != null && match.GetState() == MatchManager.State.SETUP;

        /// <summary>The lobby of the versus mode the play menu launched is up.</summary>
        protected static bool _LobbyReady() => GameState<GameStateLobby>.IsActive && GameState<GameStateLobby>.Instance.IsReady;

        /// <summary>The match has ended and its lobby is back in SETUP.</summary>
        protected static bool _BackInLobby() => _State == MatchManager.State.SETUP && GameState<GameStateLobby>.IsActive;

        /// <summary>Survival from the play menu: the lobby's lines (e.g. another hero), the hero readied, the match playing.</summary>
        protected static void _PlaySurvival(params string[] lobbyLines)
        {
            _Play("@Play", "@Survival");
            Assert.True(Host.RunUntil(() => GameManagers.Match != null && _State == MatchManager.State.WAIT && Menu<SurvivalLobbyMenu>.IsOpen(), 60 * 20));
            _Play(lobbyLines);
            _Play("!UIPlayerSubmit");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 20));
        }

        /// <summary>
        /// Restarts the survival match and, once its report has shown (what it shows checked), goes back to the survival
        /// lobby, where the hero leaves (as every test leaves the game).
        /// </summary>
        protected static void _LeaveSurvival(System.Action<SurvivalReportMenu> report = null)
        {
            _Play("RestartGame");
            Assert.True(Host.RunUntil(() => Menu<SurvivalReportMenu>.IsOpen(), 60 * 20));
            Host.RunSeconds(1f);
            report?.Invoke(Menu<SurvivalReportMenu>.Instance);
            _Play("!UIGlobalBack");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT && PlayerEntity.allHeroPlayers.Count == 0, 60 * 20));
        }

        /// <summary>The human player's hero.</summary>
        protected static PlayerEntity _HumanHero => PlayerEntity.allHeroPlayers.Find(p => p.character.RoomPlayer.IsHuman());

        /// <summary>The shards the player owns.</summary>
        protected static int _Shards()
            => GameManagers.Inventory.GetUserItems().GetItem(GameManagers.Inventory.Database.GetItemInfo("Item_Shards"))?.count ?? 0;
    }
}
