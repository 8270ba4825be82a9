/*
 * Drives the game, booted to its menu by the base class, through input lines and checks how the
 * hero, the boss, the lobby, the pad notifications, the controls screen and the glyphs respond.
 * _Line sends a line straight to PlayerInput.Handle with no added time, so a test advances the
 * simulation itself with Host.Frame or Host.RunSeconds before it reads the result. A held line
 * ("=1") is later released with "=0" before the next check or before leaving, so no press carries
 * on into the next step. The tests read the base class's _log and _exceptions lists, which fill
 * from the moment the menu boot starts.
 */
using System.Linq;
using Rewired;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The player's hands on the game started as the start program starts it: heroes, pads, remapping, glyphs.</summary>
    public class InputTests : GameAtMenu
    {
        /// <summary>
        /// Fails the test at once if PlayerInput.Handle returns false for the line; unlike _Play it
        /// skips Program.LineHandler and adds no simulated second.
        /// </summary>
        private static void _Line(string line) => Assert.True(PlayerInput.Handle(line));

        /// <summary>
        /// Finds a HeroController in the loaded scenes, so it is only used after _PlaySurvival has
        /// put a hero in play.
        /// </summary>
        private static HeroController _Hero => Object.FindObjectOfType<HeroController>();

        [Fact]
        public void HeldAxisLinesWalkTheHeroAndAnAttackLineMakesItAttackButNotInThePause()
        {
            _PlaySurvival();
            Vector3 start = _Hero.transform.position;

            // The horizontal axis is held at 1 for one simulated second; the hero must then stand
            // more than 0.5 units further along +x than at the start.
            _Line("!VikingHorizontal3RDP=1");
            Host.RunSeconds(1f);
            _Line("!VikingHorizontal3RDP=0");
            Assert.True(_Hero.transform.position.x > start.x + 0.5f);

            _Line("!VikingAttack3RDP=1");
            // One frame lets the pressed line reach the hero before PrimaryAttack is read; the
            // release gets its own frame for the same reason.
            Host.Frame();
            Assert.True(_Hero.PrimaryAttack);
            _Line("!VikingAttack3RDP=0");
            Host.Frame();
            Assert.False(_Hero.PrimaryAttack);

            // The pause disables the gameplay maps: the line presses the bound button, which the hero no longer hears.
            _Line("!UIGlobalBack");
            Assert.True(Menu<MatchPauseMenu>.IsOpen());
            _Line("!VikingAttack3RDP=1");
            Host.Frame();
            Assert.False(_Hero.PrimaryAttack);
            // The attack is released and the pause closed again, so _LeaveSurvival starts from a
            // running, unpaused match.
            _Line("!VikingAttack3RDP=0");
            _Line("!UIGlobalBack");
            _LeaveSurvival();
        }

        /// <summary>
        /// A human boss (the boss chapter of the tutorial, a Boss vs Vikings match; in the Boss vs Vikings lobby a player
        /// joins as the boss with JoinBoss) moves as the hero does.
        /// </summary>
        [Fact]
        public void HeldAxisLinesMoveAHumanBoss()
        {
            _Play("@Play", "@Tutorial");
            Assert.True(Host.RunUntil(() => TutorialChaptersMenu.IsOpen(), 3600));
            _Play("@BossTutorial");
            // The lesson, passed by the boss's attack and heavy attack, then the practice match.
            Assert.True(Host.RunUntil(() => TutorialPanel.IsOpen(), 600));
            // Each boss attack is held for two simulated seconds and then released, with two more
            // seconds before the next, to pass the lesson's steps.
            foreach (string attack in new[] { "BossPrimaryAttack", "BossSecondaryAttack" })
            {
                _Line("!" + attack + "=1");
                Host.RunSeconds(2f);
                _Line("!" + attack + "=0");
                Host.RunSeconds(2f);
            }
            Assert.True(Host.RunUntil(() => _log.Contains("[Match] Changing state from COUNTDOWN to PLAY"), 3600));
            // The boss player must not be a bot, so the movement checked below is driven by the
            // boss lines.
            Assert.False(BossPlayer.instance.character.RoomPlayer.IsBot());
            var boss = Object.FindObjectOfType<BossController>();
            Vector3 start = boss.transform.position;

            _Line("!BossHorizontal=1");
            Host.RunSeconds(1f);
            _Line("!BossHorizontal=0");
            // Distance in any direction is checked rather than along one axis; it must exceed one
            // unit after one second of holding.
            Assert.True(Vector3.Distance(start, boss.transform.position) > 1f);

            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
        }

        /// <summary>In a versus lobby a pad's player joins as the boss with its join-boss button and its submit readies it (the boss stays the boss).</summary>
        [Fact]
        public void APadsPlayerJoinsTheLobbyAsTheBossAndItsSubmitReadiesIt()
        {
            // The pad is plugged before the lobby opens so that the pad lines below have a
            // joystick to press.
            _Line("!Plug");
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            // In this order: the pad's right bumper joins as the boss, a viking bot is added on
            // the bots screen, Apply closes that screen, and the pad's south button readies the
            // boss, which moves the match to VOTE.
            _Play("!Pad Right Bumper", "@Bots", "@AddVikingBot", "@Apply", "!Pad Button South");
            Assert.Equal(PlayerFaction.BOSS, GameManagers.Room.FindLocalPlayer(p => !p.IsBot()).Faction);
            Assert.Equal(MatchManager.State.VOTE, _State);
        }

        [Fact]
        public void APadUnpluggedInAMatchShowsTheBoxAndPluggedBackGoesToItsPlayer()
        {
            _PlaySurvival();
            _Line("!Plug");
            // Player 0 is the one that gets the plugged pad; the count checks below confirm it.
            Player player = ReInput.players.GetPlayer(0);
            Assert.Equal(1, player.controllers.joystickCount);

            _Line("!Unplug");
            Assert.Equal(0, player.controllers.joystickCount);
            // On unplug the notification box opens with its disconnect part shown, and player 0 is
            // listed as disconnected.
            Assert.True(ControllerNotificationBox.IsOpen());
            Assert.True(ControllerNotificationBox.Instance.disconnect.activeSelf);
            Assert.Contains(player, InputManager.Instance.DisconnectedControllerPlayers);

            _Line("!Plug");
            Assert.Equal(1, player.controllers.joystickCount);
            Assert.True(ControllerNotificationBox.Instance.connect.activeSelf);
            Assert.Empty(InputManager.Instance.DisconnectedControllerPlayers);
            // Only logged exceptions whose text contains "TalviNix" fail this test.
            Assert.Empty(_exceptions.Where(e => e.Contains("TalviNix")));
            _LeaveSurvival();
        }

        [Fact]
        public void ARowClickedOnTheControlsScreenAndAKeyPressedRebindsTheActionAndTheKeyThenAttacks()
        {
            // The main menu's settings, their settings screen, its Input button.
            _Play("@Settings", "@Settings", "@Input");
            _Line("@VikingsTab");
            ControlsMappingEntry row = _Row("VikingAttack");
            // Glyph text is built as "<sprite=" + the element id + ">"; by default the attack row
            // shows the left mouse button.
            Assert.Equal("<sprite=" + ReInput.controllers.Mouse.GetElementId("Left Mouse Button") + ">", row.GetDisplayedText());

            _Line("@Row VikingAttack");
            Assert.True(MappingPupupMenu.IsOpen());
            Host.RunSeconds(0.2f);
            // A key line with no value, sent while the mapping popup waits, becomes the new
            // binding, and the row switches to K's glyph.
            _Line("!Key K");
            Assert.Equal("<sprite=" + ReInput.controllers.Keyboard.GetElementId("K") + ">", row.GetDisplayedText());

            Player player = InputManager.Instance.KeyboardAndMousePlayer;
            _Line("!Key K=1");
            Host.Frame();
            Assert.True(player.GetButton("VikingAttack"));
            _Line("!Key K=0");
            _Line("!Mouse Left Mouse Button=1");
            Host.Frame();
            // The left mouse button no longer triggers the action, so the remap replaced the
            // default binding instead of adding one.
            Assert.False(player.GetButton("VikingAttack"));

            // Saved through the storage's control maps path; the base storage writes nothing.
            var store = (RewiredUserData_PlatformStorage)ReInput.userDataStore;
            Assert.NotNull(store.MapSaveData.GetData(ControllerType.Keyboard, "GameVikings"));
        }

        [Fact]
        public void ARemapAppliedOnTheControlsScreenActsForThePlayerOfTheNextMatch()
        {
            _Play("@Settings", "@Settings", "@Input");
            _Line("@Vikings3RDPTab");
            _Line("@Row VikingAttack3RDP");
            Host.RunSeconds(0.2f);
            _Line("!Key K");
            Host.RunSeconds(1.5f);
            // Apply, then two backs, returns to the main menu, so the survival match below is
            // built after the remap.
            _Line("@Apply");
            _Play("@Back", "@Back");

            _PlaySurvival();
            _Line("!Key K=1");
            Host.Frame();
            Assert.True(_Hero.PrimaryAttack);
            _Line("!Key K=0");
            _Line("!Mouse Left Mouse Button=1");
            Host.Frame();
            // The hero attacks on K and not on the left mouse button, so the match used the
            // remapped binding.
            Assert.False(_Hero.PrimaryAttack);
            _Line("!Mouse Left Mouse Button=0");
            _LeaveSurvival();
        }

        [Fact]
        public void ThePageResetBringsTheDefaultBindingBack()
        {
            _Play("@Settings", "@Settings", "@Input");
            _Line("@Vikings3RDPTab");
            _Line("@Row VikingAttack3RDP");
            Host.RunSeconds(0.2f);
            // L is bound on the third-person page and K on the Vikings page, so the reset below
            // can be shown to affect only the page that is open.
            _Line("!Key L");
            Host.RunSeconds(1.5f);
            _Line("@VikingsTab");
            _Line("@Row VikingAttack");
            Host.RunSeconds(0.2f);
            _Line("!Key K");
            Host.RunSeconds(1.5f);

            // The Vikings page is the open one, so only VikingAttack returns to its default.
            _Line("@ResetPage");
            Assert.Equal("<sprite=" + ReInput.controllers.Mouse.GetElementId("Left Mouse Button") + ">", _Row("VikingAttack").GetDisplayedText());
            _Line("!Mouse Left Mouse Button=1");
            Host.Frame();
            Assert.True(InputManager.Instance.KeyboardAndMousePlayer.GetButton("VikingAttack"));

            // The other page's remap stays in force.
            _Line("!Mouse Left Mouse Button=0");
            _Line("!Key L=1");
            Host.Frame();
            Assert.True(InputManager.Instance.KeyboardAndMousePlayer.GetButton("VikingAttack3RDP"));
        }

        [Fact]
        public void RowsStayOnePerActionAfterRemapsAndVisits()
        {
            // Two visits in a row check that reopening the screen adds no extra rows for an action
            // that was already remapped.
            for (int visit = 0; visit < 2; visit++)
            {
                _Play("@Settings", "@Settings", "@Input");
                _Line("@VikingsTab");
                foreach (string key in new[] { "K", "L" })
                {
                    _Line("@Row VikingAttack");
                    Host.RunSeconds(0.2f);
                    _Line("!Key " + key);
                    Host.RunSeconds(1.5f);
                }
                Assert.Single(Object.FindObjectsOfType<ControlsMappingEntry>().Where(e => e.button != null && e.actionName == "VikingAttack" && e.controllerType == ControllerType.Keyboard));
                // Resetting the page before leaving lets the second visit start from the default
                // binding.
                _Line("@ResetPage");
                _Line("@Back");
                Host.Frame();
            }
        }

        /// <summary>
        /// Picks the last keyboard (or other given type) entry that has a button for the action;
        /// Last throws if no such entry exists.
        /// </summary>
        private static ControlsMappingEntry _Row(string action, ControllerType type = ControllerType.Keyboard)
            => Object.FindObjectsOfType<ControlsMappingEntry>().Last(e => e.button != null && e.actionName == action && e.controllerType == type);

        [Fact]
        public void ThePadsTabsPollEndsWhenAPadsButtonIsPressedAndGivesThatPadToTheSlotsPlayerUpToTheSixth()
        {
            _Line("!Plug");
            _Play("@Settings", "@Settings", "@Input");
            _Line("@PadsTab");
            var tab = Object.FindObjectOfType<ControlsSettingsTabSetup>();

            // Right moves the selection from none to the first slot, then on to the sixth, where it stays.
            for (int press = 0; press < 7; press++)
            {
                _Line("!System UIGlobalRight");
                Host.Frame();
            }
            Assert.True(tab.slots[5].highlight.gameObject.activeSelf);
            _Line("!System UIGlobalSubmit");
            Host.Frame();
            // Submit on the slot starts the poll, and its assign guide is shown until a pad button
            // ends it.
            Assert.True(tab.assignGuide.activeSelf);

            _Line("!Pad Button South");
            Host.Frame();
            Assert.False(tab.assignGuide.activeSelf);
            Assert.Equal(1, tab.slots[5].player.controllers.joystickCount);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheRowsAndTheHelpShowTheBoundElementsGlyphForTheLastUsedDevice()
        {
            _Line("!Plug");
            _Play("@Settings", "@Settings", "@Input");
            _Line("@VikingsTab");
            Assert.Equal("<sprite=" + ReInput.controllers.Keyboard.GetElementId("Space") + ">", _Row("VikingEvade").GetDisplayedText());
            // The joystick row's sprite number is checked directly, since it is not looked up by
            // element name.
            Assert.Equal("<sprite=106>", _Row("VikingEvade", ControllerType.Joystick).GetDisplayedText());
            Assert.Equal(new[] { "VikingAttack" }, GlyphTableManager.Instance.GetContextActions("Attack", ControllerType.Keyboard, InputManager.ControlMode.Normal));

            // The help's page shows the glyphs of the device used last: the keyboard's after a key, the pad's after a pad button.
            _Play("@Back", "@Back", "@Help");
            var page = Menu<HelpMenu>.Instance.menuTabs[0].GetComponent<Utils.GrandTextMesh>().textOutput;
            // A key press makes the keyboard the last used device and a pad press switches to the
            // pad; the help page's text must follow each change.
            _Line("!Key K");
            Assert.Contains("evade <sprite=" + ReInput.controllers.Keyboard.GetElementId("Space") + ">", page.text);
            _Line("!Pad Right Stick Press");
            Assert.Contains("evade <sprite=106>", page.text);
        }

        [Fact]
        public void AButtonListenerThatRemovesItselfLeavesTheOtherListenersOfItsNameHeard()
        {
            int first = 0, second = 0;
            System.Action<bool> once = null;
            // This listener removes itself from inside its own callback; after one frame both
            // counters must be 1 and no exception logged, so the removal did not skip or break the
            // other "Submit" listener during the same dispatch.
            once = held =>
            {
                first++;
                InputManager.Instance.RemoveListenerButtonState("Submit", once);
            };
            InputManager.Instance.AddListenerButtonState("Submit", once);
            InputManager.Instance.AddListenerButtonState("Submit", held => second++);
            Host.Frame();
            Assert.Equal(1, first);
            Assert.Equal(1, second);
            Assert.Empty(_exceptions);
        }
    }
}
