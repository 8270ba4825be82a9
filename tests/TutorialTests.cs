using System.Linq;
using TalviNix.Start;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The tutorial, launched in the game started as the start program starts it, played by clicks and actions.</summary>
    public class TutorialTests : GameAtMenu
    {
        private int _Index(string change) => _log.IndexOf("[Match] Changing state from " + change);

        private static bool _Clickable(string name) => Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == name && b.IsInteractable());

        /// <summary>The tutorial opened, its viking chapter chosen by its button.</summary>
        private void _VikingChapter()
        {
            _Play("@Play", "@Tutorial");
            Assert.True(Host.RunUntil(() => TutorialChaptersMenu.IsOpen(), 3600));
            _Play("@VikingTutorial");
            Assert.True(Host.RunUntil(() => TutorialPanel.IsOpen(), 600));
        }

        /// <summary>
        /// The lesson's steps passed by walking and attacking, then the practice match played until the finish menu: the hero
        /// respawned by the player's respawn action, by its key and by the mouse.
        /// </summary>
        private void _ToTheFinish()
        {
            _VikingChapter();
            PlayerInput.Hold("VikingHorizontal", 1f);
            Assert.True(Host.RunUntil(() => TutorialPanel.Instance?.message.localizedStringID == "tutorial_viking_attack", 3600));
            PlayerInput.Hold("VikingHorizontal", 0f);
            PlayerInput.Hold("VikingAttack", 1f);
            Host.RunSeconds(0.5f);
            PlayerInput.Hold("VikingAttack", 0f);
            Assert.True(Host.RunUntil(() => _Index("COUNTDOWN to PLAY") >= 0, 3600));
            _RespawnsToTheFinish("!UIPlayerRespawn", "!Key R", "@RespawnButton(Clone)");
        }

        /// <summary>
        /// The boss's bot kills the hero: three respawns, each by a line that presses the HUD's button (the life pool of 3),
        /// then the fourth death.
        /// </summary>
        private void _RespawnsToTheFinish(params string[] respawns)
        {
            foreach (string respawn in respawns)
            {
                Assert.True(Host.RunUntil(() => _Clickable("RespawnButton(Clone)"), 3600));
                _Play(respawn);
            }
            Assert.True(Host.RunUntil(() => TutorialFinishMenu.IsOpen(), 6000));
        }

        [Fact]
        public void TheChaptersMenuPlaysAChapterByItsButtonOrItsRowFromThePause()
        {
            _VikingChapter();
            Assert.Equal("tutorial_viking_move", TutorialPanel.Instance.message.localizedStringID);
            // Back closes the lesson's panel, then the HUD's back pauses; the pause's Chapters lists each faction's lessons.
            PlayerInput.Press("UIGlobalBack");
            Host.RunSeconds(1);
            PlayerInput.Press("UIGlobalBack");
            Assert.True(PlayerInput.Click("Chapters"));
            Assert.True(TutorialChaptersMenu.Instance.expandedGroup.activeInHierarchy);
            Assert.True(PlayerInput.Click("tutorial_boss"));
            Assert.True(Host.RunUntil(() => TutorialPanel.IsOpen(), 600));
            Assert.Equal("tutorial_boss_attack", TutorialPanel.Instance.message.localizedStringID);
            Assert.False(BossPlayer.instance.character.RoomPlayer.IsBot());

            // The boss's lesson passed by its attacks, its practice match left from the pause.
            foreach (string attack in new[] { "BossPrimaryAttack", "BossSecondaryAttack" })
            {
                PlayerInput.Hold(attack, 1f);
                Host.RunSeconds(2f);
                PlayerInput.Hold(attack, 0f);
                Host.RunSeconds(2f);
            }
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY && _Index("WAIT to COUNTDOWN") >= 0, 3600));
            PlayerInput.Press("UIGlobalBack");
            Assert.True(PlayerInput.Click("MainMenu"));
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void ALessonStepPassesOnThePlayersActionAndThePracticeMatchEndsByItsRules()
        {
            _ToTheFinish();
            Assert.Equal(MatchMode.MatchResult.BOSS_WIN, GameManagers.Match.Mode.Result);
            Assert.Equal(0, ((BossVsVikingsTutorialMode)GameManagers.Match.Mode).LifePoolCount);
            Assert.True(_Index("WAIT to PLAY") < _Index("PLAY to WAIT") && _Index("PLAY to WAIT") < _Index("WAIT to COUNTDOWN"));
            Assert.True(PlayerInput.Click("Exit"));
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
            Assert.Empty(PlayerEntity.allHeroPlayers);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheFinishMenusRematchPlaysTheMatchAgainWithAFullLifePoolAndReplayGoesBackToTheChaptersWhoseBackExits()
        {
            _ToTheFinish();
            Assert.True(PlayerInput.Click("Rematch"));
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 3600));
            Assert.Equal(3, ((BossVsVikingsTutorialMode)GameManagers.Match.Mode).LifePoolCount);
            // A pad plugged in goes to the player, whose hero its respawn button brings back.
            _Play("!Plug");
            _RespawnsToTheFinish("!Pad Button West", "!Pad Button West", "!Pad Button West");
            Assert.True(PlayerInput.Click("Replay"));
            Assert.True(Host.RunUntil(() => TutorialChaptersMenu.IsOpen(), 600));
            Assert.Equal(MatchManager.State.WAIT, _State);
            // Back on the chapters menu is its exit: to the main menu.
            _Play("!Key Escape");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
            Assert.Empty(_exceptions);
        }
    }
}
