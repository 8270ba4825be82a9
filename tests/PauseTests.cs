using TalviNix.Game;
using TalviNix.Progression;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The pause menus played as the start plays them: the settings they open, and each mode's own buttons.</summary>
    public class PauseTests : GameAtMenu
    {

        /// <summary>The pause's Settings opens the settings screen over it; its Back returns to the pause.</summary>
        private static void _SettingsAndBack<T>() where T : Menu<T>
        {
            Assert.True(Menu<T>.Instance.IsActive);
            _Play("@Settings");
            Assert.True(Menu<SettingsMenu>.Instance.IsActive);
            _Play("@Back");
            Assert.False(Menu<SettingsMenu>.IsOpen());
            Assert.True(Menu<T>.Instance.IsActive);
        }

        private static bool _Has<T>(string button) where T : Menu<T> => Menu<T>.Instance.transform.Find(button) != null;

        private void _AssertClean()
        {
            Assert.DoesNotContain(_log, m => m.StartsWith("[MENU] No"));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheVersusLobbyMatchHallsAndStoryPausesOpenTheSettingsAndBackReturnsToThem()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinHero", "@Pause");
            _SettingsAndBack<LobbyPauseMenu>();
            _Play("@Help");
            Assert.True(Menu<TutorialHelpMenu>.IsOpen());
            _Play("!UIGlobalBack", "@Resume", "@Bots", "@AddBossBot", "@Apply", "!UIPlayerSubmit");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            _Play("!UIGlobalBack");
            _SettingsAndBack<MatchPauseMenu>();
            _Play("@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
            // PlayFab signed in meanwhile: the welcome screen opens over the menu when the title has news not yet seen.
            _Play("");
            if (Menu<WelcomeMenu>.IsOpen()) _Play("@Back");

            // The hall's screen takes clicks once the campaign's loading screen over it is gone.
            _Play("@Valhalla");
            Assert.True(Host.RunUntil(() => HallsOfValhallaMenu.IsOpen() && HallsOfValhallaMenu.Instance.IsActive, 60 * 60));
            _Play("@Pause");
            _SettingsAndBack<HallsOfGodsPauseMenu>();
            _Play("@Help");
            Assert.True(Menu<TutorialHelpMenu>.IsOpen());
            _Play("!UIGlobalBack");
            Assert.True(HallsOfGodsPauseMenu.Instance.IsActive);
            _Play("@BackToMainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));

            // The intro's story, whose pause opens on the system player's back action.
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => Menu<CutscenePanel>.IsOpen(), 60 * 10));
            _Play("!System UIGlobalBack");
            _SettingsAndBack<IntroStoryPauseMenu>();
            Assert.True(GameStateManager.Instance.IsPaused);
            _Play("@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
            _AssertClean();
        }

        [Fact]
        public void SurvivalsAndTheIntrosPausesHoldTheButtonsTheirModesHandle()
        {
            _Play("@Play", "@Survival", "", "", "!UIPlayerSubmit");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            // The hero walks, as the movement tip asks (which clears it); back closes the tips, the next back pauses.
            _Play("!VikingHorizontal3RDP=1", "", "", "!VikingHorizontal3RDP=0");
            var survival = (SurvivalMode)GameManagers.Match.Mode;
            Assert.True(survival.GetClearedHintsCount() > 0);
            _Pause();
            Assert.False(_Has<MatchPauseMenu>("Lobby"));
            _SettingsAndBack<MatchPauseMenu>();
            _Play("@ResetHints");
            Assert.Equal(0, survival.GetClearedHintsCount());
            // Survival's campaign reset restarts its match; back leaves its end for the hero's lobby, paused from there.
            _Play("@CampaignReset");
            Assert.Equal(MatchManager.State.END, _State);
            Assert.False(GameStateManager.Instance.IsPaused);
            _Play("!UIGlobalBack");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.WAIT, 60 * 10));
            _Pause();
            _Play("@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));

            // The intro's (its chapter reached by the story pause's skip): no lobby nor hints; its campaign reset replays
            // the campaign from the main menu.
            _Play("@Campaign");
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<CanvasCutsceneFader>() != null, 60 * 10));
            _Play("!System UIGlobalBack", "@Skip");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 30));
            _Play("!UIGlobalBack");
            Assert.False(_Has<MatchPauseMenu>("Lobby") || _Has<MatchPauseMenu>("ResetHints"));
            _Play("@CampaignReset");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 60 * 10));
            Assert.Contains(_log, m => m.StartsWith("Analytics event: campaign_replay"));
            _AssertClean();
        }

        /// <summary>Back closes survival's tips when they show, then pauses.</summary>
        private static void _Pause()
        {
            if (TipsPanel.IsOpen()) _Play("!UIGlobalBack");
            _Play("!UIGlobalBack");
            Assert.True(MatchPauseMenu.IsOpen());
        }
    }
}
