using System.Linq;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>
    /// The screens of a match played as the start plays it (typed lines, '!' presses and '@' clicks): the versus lobby,
    /// the map vote, the HUD, the pause menus, the awards, the tutorial's and the intro's.
    /// </summary>
    public class LobbyTests : GameAtMenu
    {
        private static string _Text(Component root, string name)
            => root.GetComponentsInChildren<TMP_Text>().First(t => t.name == name).text;

        /// <summary>The lobby of the mode, joined by the local player, with bots added on the bots screen, all ready and voting.</summary>
        private void _LobbyToPlay(string mode, params string[] bots)
        {
            _Play("@Play", "@" + mode);
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinHero", "@Bots");
            Assert.True(Menu<BotsMenu>.IsOpen());
            _Play(bots);
            _Play("@Apply");
            Assert.True(Menu<LobbyMenu>.Instance.IsActive);
            Assert.Equal(bots.Length + 1, Menu<LobbyMenu>.Instance.OccupiedSlotCount);

            _Play("!UIPlayerSubmit");
            Assert.Equal(MatchManager.State.VOTE, _State);
            Assert.True(Menu<MapSelectionMenu>.IsOpen());
            _Play("", "!UIPlayerUp");
            Assert.Equal(0, GameManagers.Room.FindLocalPlayer(p => !p.IsBot()).Vote);
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
        }

        /// <summary>Pause by the back action (the HUD's, or the line's), then resume with the pause menu's button.</summary>
        private static void _PauseAndResume<T>(string back = "!UIGlobalBack") where T : Menu<T>
        {
            _Play(back);
            Assert.True(Menu<T>.IsOpen());
            Assert.True(GameStateManager.Instance.IsPaused);
            _Play("@Resume");
            Assert.False(Menu<T>.IsOpen());
            Assert.False(GameStateManager.Instance.IsPaused);
        }

        /// <summary>The awards list each player's award and scores; continue brings the lobby back at once.</summary>
        private void _Awards(System.Action @continue)
        {
            Assert.True(Host.RunUntil(() => Menu<AwardsMenu>.IsOpen() && Menu<AwardsMenu>.Instance.GetComponentsInChildren<UILobbyDisplayStatsContent>().Length > 0, 60 * 60));
            AwardsMenu awards = Menu<AwardsMenu>.Instance;
            Assert.Contains(awards.GetComponentsInChildren<TMP_Text>(), t => t.name == "_selectionTitleTPro" && t.text.StartsWith("award_"));
            @continue();
            Assert.True(Host.RunUntil(() => Menu<LobbyMenu>.Instance.IsActive, 60 * 3));
            Assert.Equal(MatchManager.State.SETUP, _State);
        }

        [Fact]
        public void BossVsVikingsFromTheLobbyThroughTheHudAndPauseToTheAwardsAndBack()
        {
            _LobbyToPlay("BossVsVikings", "@AddBossBot", "@AddVikingBot");
            var hud = (MatchHudLocal)Menu<GameHUD>.Instance;
            _Play("EnrageBoss", "Lifepool 3");
            Assert.Equal(1f, hud.bossRagebar.lifeBar.fillAmount);
            Assert.Equal("3", hud.lifePoolCount.text);
            // The boss's bot hits the local viking, who stands still: the viking's life bar follows.
            AvatarState viking = _HumanHero.AvatarState;
            var lifeBar = hud.GetComponentInChildren<WidgetVikingLifeBar>();
            Assert.True(Host.RunUntil(() => viking.HitPoints < 80f && _Text(lifeBar, "lifeText") == (int)viking.HitPoints + "/80", 60 * 60 * 3));
            Assert.NotEqual("00:00", _Text(hud.GetComponentInChildren<UI.WidgetClock>(), "timerText"));
            _PauseAndResume<MatchPauseMenu>();

            _Play("EndGame 0");
            Assert.True(Host.RunUntil(() => Menu<CutsceneHUD_Menu>.IsOpen(), 60 * 10));
            // Back leaves the awards on view; their skip ends them.
            _Awards(() =>
            {
                _Play("!UIGlobalBack");
                Assert.True(Menu<AwardsMenu>.Instance.IsActive);
                Assert.True(PlayerInput.Click("Skip"));
            });

            // Back in the lobby pauses (not uncovering the awards), with the keyboard's player seated or a pad and none;
            // a seated player's own back (Backspace, the pad's one back button) leaves the slot only. Resumed, the lobby
            // stands on its own, as before any match: no join offered to the seated viking.
            _Play("!UIGlobalBack");
            Assert.True(Menu<LobbyPauseMenu>.IsOpen());
            _Play("@Resume");
            Assert.False(Menu<AwardsMenu>.IsOpen());
            Assert.False(Menu<LobbyMenu>.Instance.heroJoinButton.activeSelf);
            _Play("!UIPlayerBack", "!Plug", "!Pad Left Bumper");
            Assert.Equal(0, GameManagers.Room.FindLocalPlayer(p => !p.IsBot()).Description.localId);
            _Play("!Pad Button East");
            Assert.Null(GameManagers.Room.FindLocalPlayer(p => !p.IsBot()));
            Assert.True(Menu<LobbyMenu>.Instance.IsActive);
            _Play("!Pad Button East");
            Assert.True(Menu<LobbyPauseMenu>.IsOpen());
        }

        [Fact]
        public void VikingsVsVikingsFromTheLobbyWithTeamScoresToTheAwardsAndTheSystemPlayersContinue()
        {
            _LobbyToPlay("VikingsVsVikings", "@AddVikingBot", "@AddVikingBot", "@AddVikingBot");
            var hud = (VersusHud)Menu<GameHUD>.Instance;
            Assert.All(hud.teamScoreWidgets, w => Assert.Equal("0", w.score.text));
            Assert.Equal(4, hud.GetComponentsInChildren<WidgetVersusPlayerScore>().Length);
            Assert.NotEqual("00:00", _Text(hud.GetComponentInChildren<UI.WidgetClock>(), "timerText"));
            _PauseAndResume<MatchPauseMenu>();

            // The bots fight: a kill scores for the killer's team, and its widget shows the score.
            var mode = (IMatchWithTeamScore)GameManagers.Match.Mode;
            Assert.True(Host.RunUntil(() => System.Array.Exists(hud.teamScoreWidgets, w => mode.GetTeamScore(w.teamId) > 0
                && w.score.text == mode.GetTeamScore(w.teamId).ToString()), 60 * 60 * 3));

            _Play("EndGame");
            _Awards(() => PlayerInput.Press("UIGlobalSubmit", Rewired.ReInput.players.GetSystemPlayer().id));
        }

        [Fact]
        public void TheTutorialPausesResumesAndGoesBackToTheMainMenu()
        {
            // The chapters menu's viking tutorial, its lesson's steps passed by walking, then attacking.
            _Play("@Play", "@Tutorial");
            Assert.True(Host.RunUntil(() => TutorialChaptersMenu.IsOpen(), 60 * 30));
            _Play("@VikingTutorial");
            Assert.True(Host.RunUntil(() => TutorialPanel.IsOpen(), 60 * 10));
            _Play("!VikingHorizontal=1", "!VikingHorizontal=0", "", "", "!VikingAttack=1", "!VikingAttack=0");
            Assert.True(Host.RunUntil(() => _log.Contains("[Match] Changing state from COUNTDOWN to PLAY"), 60 * 30));

            _PauseAndResume<TutorialPauseMenu>();
            _Play("ShowTimer");
            Assert.Contains("Timer 0", _log);
            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive, 60 * 10));
        }

        [Fact]
        public void TheIntroAndItsStoryPauseResumeAndGoBackToTheMainMenu()
        {
            // The story's pause opens on the system player's back action; its Continue then leads to the chapter.
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => Menu<CutscenePanel>.IsOpen(), 60 * 10));
            _PauseAndResume<IntroStoryPauseMenu>("!System UIGlobalBack");
            Assert.True(Host.RunUntil(() => Object.FindObjectOfType<CanvasCutsceneFader>()?.skipButton.gameObject.activeInHierarchy == true, 60 * 20));
            _Play("@Continue");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 30));
            _PauseAndResume<MatchPauseMenu>();
            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive, 60 * 10));
        }
    }
}
