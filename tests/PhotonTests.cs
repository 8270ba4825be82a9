/*
 * Drives online play end to end through the start's own inputs: named button clicks
 * (PlayerInput.Click), lines for a loopback guest (Guest.Handle), console commands (_Type) and
 * network switches (Online.Handle), each followed by Host.RunUntil waits on the match state, open
 * menus or log lines. Shared setups are built from small helpers: _OpenMatchList waits for mimic
 * entries, _GuestInAHostedMatch creates and starts a Boss vs Vikings game with a guest, and
 * _JoinASessionNobodyHosts leads to the connect-failed panel. _Printed captures console output so
 * tests can check what the guest and the state printer write. The base's _log, _exceptions and
 * _State are read after the steps to check their effects.
 */
using System.Linq;
using Bolt;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>Online play from the main menu's online and quick match buttons, with a loopback guest, as the start plays it.</summary>
    public class PhotonTests : GameAtMenu
    {
        /// <summary>
        /// The button name is the assertion's message, so a click that finds nothing fails naming
        /// the button it looked for.
        /// </summary>
        private static void _Click(string button) => Assert.True(PlayerInput.Click(button), button);

        /// <summary>
        /// Each line is sent with "Guest " put before it, so _Guest("join Bob") hands "Guest join
        /// Bob" to Guest.Handle; the first refused line fails the test and the lines after it are
        /// not sent.
        /// </summary>
        private static void _Guest(params string[] lines)
        {
            foreach (string line in lines) Assert.True(Guest.Handle("Guest " + line));
        }

        /// <summary>The online button's match list, once it lists mimic servers.</summary>
        private static void _OpenMatchList()
        {
            _Click("Online");
            // Waits until at least one mimic entry exists in the scene, so callers can pick an
            // entry or click a list button at once.
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<MimicMatchListEntry>().Length > 0, 60 * 10));
        }

        /// <summary>The lobby is up and this run's match manager is in SETUP.</summary>
        private bool _InLobby => GameState<GameStateLobby>.IsActive && _log.Contains("[Match] Changing state from NONE to SETUP");

        /// <summary>A created Boss vs Vikings game, the host's player its boss and a guest's hero in its match, playing.</summary>
        private void _GuestInAHostedMatch()
        {
            _OpenMatchList();
            _Click("CreateBossVsVikings");
            Assert.True(Host.RunUntil(() => _InLobby && Menu<LobbyMenu>.IsOpen(), 60 * 10));
            // Mixes the three input kinds _Play takes: the host's player takes the boss slot and
            // readies, the guest joins as Ann and readies, the vote timer is stopped, then the
            // guest's vote lets the match go on.
            _Play("@JoinBoss", "@BossReady", "Guest join Ann", "Guest ready", "StopVoteTimer True", "Guest vote 0");
            // Callers rely on the match being in PLAY when this returns.
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
        }

        [Fact]
        public void AGuestPlaysAMatchInAHostedMimicServerAndGetsEachStateChange()
        {
            // The mimics' draws (group sizes, votes, emotes) come from the seeded random: with this seed a mimic emotes in the lobby.
            Random.InitState(3);
            _OpenMatchList();
            // Waits for an entry whose player text ends in "/ 5", the kind the mimic server test
            // below treats as Boss vs Vikings; an entry of another size would not do.
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<MimicMatchListEntry>().Any(e => e.players.text.EndsWith("/ 5")), 60 * 30));
            MimicMatchListEntry server = Object.FindObjectsOfType<MimicMatchListEntry>().First(e => e.players.text.EndsWith("/ 5"));
            // List entries are clicked by their host text, so the same text is later compared with
            // the mimics' host moniker.
            _Click(server.host.text);
            // More than one room player means the mimics are already in the room before the guest
            // joins.
            Assert.True(Host.RunUntil(() => _InLobby && GameManagers.Room.GetPlayerCount() > 1, 60 * 10));
            Assert.True(GameManagers.ModeManager.IsOnlineMode());
            Assert.Equal(server.host.text, GameManagers.Mimics.MimicHostMoniker);

            var emotes = new System.Collections.Generic.List<string>();
            // Mimics get " (mimic)" added to their name, so the checks at the end can tell the
            // guest's emote (plain "Bob") from a mimic's.
            GameManagers.Room.OnPlayerEmote += (player, emote) => emotes.Add(player.Description.name + (player.Description.isMimic ? " (mimic)" : ""));

            _Guest("join Bob");
            Host.RunFrames(2);
            // The host's log must name the group id the guest was given in its accept token, tying
            // the added player to this guest.
            Assert.Contains(_log, m => m.StartsWith("Adding player g:" + ((ServerAcceptToken)Guest.Client.AcceptToken).groupId));
            _Guest("ready");
            // The match reaches VOTE only once the guest has readied.
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.VOTE, 60 * 30));
            _Guest("vote 1", "emote 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            // Ending the match from the console sends it through END and RESET back to SETUP,
            // which the wait below expects.
            _Type("EndGame 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP, 60 * 30));

            // The guest's received match state events, in arrival order.
            var received = Guest.Client.Received.OfType<MatchStateEvent>().Select(e => (MatchManager.State)e.State).ToList();
            // The list must equal exactly these seven states in this order; a state missing,
            // repeated or extra fails, so the guest saw each change from VOTE to RESET once.
            Assert.Equal(new[] { MatchManager.State.VOTE, MatchManager.State.LOAD, MatchManager.State.INIT, MatchManager.State.COUNTDOWN,
                MatchManager.State.PLAY, MatchManager.State.END, MatchManager.State.RESET }, received);
            // The guest also received the added event for its own player, named Bob.
            Assert.Contains(Guest.Client.Received, e => e is RoomPlayerAddedEvent added && ((RoomPlayerToken)added.Identity).name == "Bob");
            Assert.True(GameManagers.Room.FindPlayers(p => p.Description.isMimic).Count > 0);
            Assert.Contains("Bob", emotes);
            Assert.Contains(emotes, e => e.EndsWith(" (mimic)"));
            // (The console's scan of every loaded assembly fails on one of the test host's.)
            Assert.DoesNotContain(_exceptions, m => !m.StartsWith("System.TypeLoadException"));
        }

        /// <summary>What the start prints (the guest's lines, ?State) while the action runs.</summary>
        private static string _Printed(System.Action action)
        {
            // Console.Out is swapped for a string writer so the start's prints can be searched as
            // one text after the action.
            var output = new System.IO.StringWriter();
            System.IO.TextWriter console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an assertion failing inside the action still leaves the
                // console writing to its own output.
                System.Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void AGuestsHeldLinesWalkItsHeroAndItsShotAtTheBossLowersTheBossesLifeOnTheHostsHud()
        {
            string printed = _Printed(() =>
            {
                _GuestInAHostedMatch();
                // First state print, before the hero moves; the second is made after the shot.
                PlayerInput.PrintState();
                // The hero walks right, then forward to stand facing the boss (the host's idle player), and shoots.
                _Play("Guest hold VikingHorizontal=1", "", "", "", "Guest hold VikingHorizontal=0", "Guest hold VikingVertical=1", "Guest hold VikingVertical=0");
                // The boss's life text is read from the host's HUD widget, not from the guest.
                TMPro.TMP_Text bossLife = Object.FindObjectOfType<WidgetBossLifeBar>().lifeText;
                Assert.Equal("600/600", bossLife.text);
                _Guest("press VikingAttack");
                Host.RunSeconds(0.1f);
                PlayerInput.PrintState();
                // Any change from full life shows the guest's shot reached the boss.
                Assert.True(Host.RunUntil(() => bossLife.text != "600/600", 60 * 3));
                // Walked back, facing away from the boss, its shots (the arrows the first left at the boss) miss it.
                string life = bossLife.text;
                _Play("Guest hold VikingVertical=-1", "Guest hold VikingVertical=0", "Guest press VikingAttack", "Guest press VikingAttack", "");
                Assert.Equal(life, bossLife.text);
            });
            // Only the remote hero's lines are kept; exactly two are expected, one from each
            // PrintState call.
            string[] states = printed.Split('\n').Where(l => l.StartsWith("Hero Ann (remote) at ")).ToArray();
            Assert.Equal(2, states.Length);
            // The parts before the first comma must differ, so the hero's printed state changed
            // between the two prints.
            Assert.NotEqual(states[0].Split(',')[0], states[1].Split(',')[0]);
            Assert.EndsWith(", attacking", states[1].Trim());
            // The guest's entity id is taken from its own print, so the state lines of that entity
            // can be found below.
            string entity = System.Text.RegularExpressions.Regex.Match(printed, @"\[Guest\] controls entity (\d+)").Groups[1].Value;
            // Some state line of that entity must carry the movement held at first, right at full
            // strength.
            Assert.Contains(printed.Split('\n'), l => l.StartsWith("[Guest] entity " + entity + " state ") && l.Contains("Movement (1.00, 0.00)"));
        }

        [Fact]
        public void AGuestPrintsEachEventItReceivesItsReadyAndEmoteToo()
        {
            string printed = _Printed(() =>
            {
                _OpenMatchList();
                _Click("CreateBossVsVikings");
                Assert.True(Host.RunUntil(() => _InLobby, 60 * 10));
                _Guest("join Ann");
                Host.RunFrames(2);
                _Guest("ready", "emote 2");
                Host.RunFrames(2);
            });
            // The group id the guest was given; each of its events below must name it.
            int group = ((ServerAcceptToken)Guest.Client.AcceptToken).groupId;
            Assert.Contains("[Guest] RoomGroupAddedEvent: Id " + group + ", Moniker Ann, Size 1", printed);
            Assert.Contains("[Guest] RoomPlayerReadyUpdateEvent: GroupId " + group + ", LocalId 0, Ready True", printed);
            // The emote number matches the one sent in "emote 2", and the ready line matches
            // "ready".
            Assert.Contains("[Guest] RoomPlayerEmoteEvent: GroupId " + group + ", LocalId 0, Emote 2", printed);
        }

        [Fact]
        public void TakingTheNetworkAwayShowsTheGamesNoticeAndAHostedMatchOrAHostBeingCreatedEndsAtTheMainMenu()
        {
            // With the network off before anything is online, clicking Online must bring the
            // disconnect notice rather than the list.
            Assert.True(Online.Handle("Network off"));
            _Click("Online");
            Host.RunFrames(2);
            var notice = Object.FindObjectOfType<NetworkDisconnectMenu>();
            Assert.True(notice != null && notice.IsActive);
            Assert.Equal("network_message_networkdown", notice.resonText.text);
            // The list menu may never have been made, so its instance is checked for null before
            // its state.
            Assert.False(MatchListMenu.Instance != null && MatchListMenu.Instance.IsActive);

            // Lost in a match whose only hero is the guest: the guest is dropped, the notice shows, then the main menu.
            Assert.True(Online.Handle("Network on"));
            // The same notice object must close once the network is back before the next part
            // starts.
            Assert.True(Host.RunUntil(() => !notice.IsActive, 60 * 10));
            _GuestInAHostedMatch();
            Online.Handle("Network off");
            // The guest's client is gone and Bolt has stopped on the host.
            Assert.True(Host.RunUntil(() => Guest.Client == null && !BoltNetwork.IsRunning, 60));
            // The host logged a client lost for timeout, not a clean leave.
            Assert.Contains(_log, m => m.StartsWith("Client disconnected") && m.EndsWith(" Timeout"));
            Assert.Null(GameManagers.Room.FindPlayer(p => p.Description.name == "Ann"));
            Assert.True(RoomEventsPanel.IsOpen());
            notice = Object.FindObjectOfType<NetworkDisconnectMenu>();
            Assert.True(notice != null && notice.IsActive);
            Assert.Equal("network_message_networkdced", notice.resonText.text);
            Assert.Equal("network_message_returntomenu", notice.nextActionText.text);
            // The notice closes by itself and leaves the main menu open.
            Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive && Menu<MainMenu>.IsOpen() && !NetworkDisconnectMenu.IsOpen(), 60 * 10));

            // A game created, or a mimic's joined, while the network is off ends there too, and is created once it is back.
            foreach (string button in new[] { "CreateVikingsVsVikings", "JoinMimic" })
            {
                Online.Handle("Network on");
                _OpenMatchList();
                Online.Handle("Network off");
                _Click(button);
                Assert.True(Host.RunUntil(() => NetworkDisconnectMenu.IsOpen(), 60 * 2));
                // Whether creating or joining, the attempt ends on the main menu with the list and
                // notice closed.
                Assert.True(Host.RunUntil(() => !NetworkDisconnectMenu.IsOpen() && !MatchListMenu.IsOpen() && Menu<MainMenu>.Instance.IsActive, 60 * 10));
            }
            Online.Handle("Network on");
            _OpenMatchList();
            _Click("CreateBossVsVikings");
            // Exactly two SETUP starts in the log: one from the match hosted earlier and one from
            // this creation, so none of the failed attempts got that far.
            Assert.True(Host.RunUntil(() => _log.Count(m => m == "[Match] Changing state from NONE to SETUP") == 2, 60 * 10));
            _Guest("join Bob");
            // The guest's join is accepted, giving it a client.
            Assert.NotNull(Guest.Client);
        }

        [Fact]
        public void AGuestWhoLeavesTheBossSlotEmptiesItsPanelInTheLobby()
        {
            _OpenMatchList();
            _Click("CreateBossVsVikings");
            Assert.True(Host.RunUntil(() => _InLobby, 60 * 10));
            _Guest("join Bob BOSS");
            Host.RunFrames(2);
            // The lobby's screen reader print must show Bob's name in a player title.
            Assert.Contains("_playerTitleTPro: Bob", _Printed(() => ScreenReader.Print("Lobby")));
            _Guest("leave");
            Host.RunFrames(2);
            // After the guest leaves, no "Bob" is left anywhere in the lobby's print.
            Assert.DoesNotContain("Bob", _Printed(() => ScreenReader.Print("Lobby")));
        }

        [Fact]
        public void AMimicServersMimicsChangeCharacterBotsAndBalanceAndOneClosesItsServer()
        {
            // The mimics' draws (group sizes, votes, emotes) come from the seeded random: with this seed the mimics change the bots after the match.
            Random.InitState(3);
            // Vikings vs Vikings: the teams are balanced with bots.
            _OpenMatchList();
            // The "/ 4" entry is the Vikings vs Vikings mimic server.
            MimicMatchListEntry versus = Object.FindObjectsOfType<MimicMatchListEntry>().First(e => e.players.text.EndsWith("/ 4"));
            _Click(versus.host.text);
            // The lobby must have bots and the same number of filled slots on teams 1 and 2.
            Assert.True(Host.RunUntil(() => _InLobby && GameManagers.Room.FindPlayers(p => p.IsBot()).Count > 0
                && GameManagers.Room.GetSlotsCount(s => s.player != null && s.teamId == 1) == GameManagers.Room.GetSlotsCount(s => s.player != null && s.teamId == 2), 60 * 10));
            _Click("Pause");
            _Click("MainMenu");
            Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive && Object.FindObjectOfType<MainMenu>() != null, 60 * 10));

            // Boss vs Vikings: after a match the mimics change character, the bots change, then the server closes.
            _OpenMatchList();
            // The "/ 5" entry is the Boss vs Vikings mimic server.
            MimicMatchListEntry boss = Object.FindObjectsOfType<MimicMatchListEntry>().First(e => e.players.text.EndsWith("/ 5"));
            _Click(boss.host.text);
            Assert.True(Host.RunUntil(() => _InLobby && GameManagers.Room.FindPlayers(p => p.Description.isMimic).Count > 0, 60 * 10));
            // Adding a hero bot lets this match start and reach PLAY.
            _Type("AddRandomHeroBot");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 90));
            int mimicChanges = 0;
            // Registered after PLAY, so only character changes from the match's end on are
            // counted, and of those only the mimics'.
            GameManagers.Characters.RegisterAvatarChangeCallback(c => mimicChanges += c.RoomPlayer.Description.isMimic ? 1 : 0);
            _Type("EndGame 0");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP, 60 * 30));
            // Both a mimic's character change and the bots' removal must have happened.
            Assert.True(Host.RunUntil(() => mimicChanges > 0 && GameManagers.Room.FindPlayers(p => p.IsBot()).Count == 0, 60 * 10));
            // The server closing sends the host back to the menu state with no click.
            Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive, 60 * 20));
        }

        /// <summary>The mimic actions these components' events still hold.</summary>
        private static int _MimicListeners(Component[] components)
        {
            // Adds up, over every given component, the delegate entries whose target is a mimic
            // action.
            int count = 0;
            foreach (Component component in components)
                for (System.Type type = component.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is System.Delegate listeners)
                            count += listeners.GetInvocationList().Count(d => d.Target is Mimics.PlayerActionBase);
            // Each type in the chain is read with DeclaredOnly, so every field is read exactly
            // once, private ones of base types too; a field-like event keeps its handlers in such
            // a field, so its listeners are counted, while null fields and static fields are not.
            return count;
        }

        [Fact]
        public void LeavingAMimicServerDisposesEveryMimicActionSoNoneStaysOnTheMatchRoomOrCharacterEvents()
        {
            // Same seed as the tests above, so the same mimic servers are listed.
            Random.InitState(3);
            // Both server sizes are left in turn, the four-player one and then the five-player
            // one.
            foreach (string players in new[] { "/ 4", "/ 5" })
            {
                _OpenMatchList();
                _Click(Object.FindObjectsOfType<MimicMatchListEntry>().First(e => e.players.text.EndsWith(players)).host.text);
                Assert.True(Host.RunUntil(() => _InLobby && GameManagers.Room.FindPlayers(p => p.Description.isMimic).Count > 0, 60 * 10));
                // The match's, the room's and the characters' managers, with the components beside them.
                Component[] managers = new object[] { GameManagers.Match, GameManagers.Room, GameManagers.Characters }
                    .SelectMany(m => ((Component)m).GetComponents<Component>()).ToArray();
                // Listeners must exist before leaving, otherwise the zero after leaving would
                // prove nothing.
                Assert.True(_MimicListeners(managers) > 0);
                _Click("Pause");
                _Click("MainMenu");
                Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive && Object.FindObjectOfType<MainMenu>() != null, 60 * 10));
                // The same components, read again after leaving, must hold no mimic action.
                Assert.Equal(0, _MimicListeners(managers));
            }
            Assert.DoesNotContain(_exceptions, m => !m.StartsWith("System.TypeLoadException"));
        }

        [Fact]
        public void QuickMatchPastASessionThatDoesNotAnswerLeavesItsModeAndHostsAMimicServer()
        {
            // A search left by back hosts nothing; one not left fills its mimic server with no exception (the searches
            // before it let the mimics' table take a Boss vs Vikings server).
            _Play("@QuickMatch", "@QuickBossVsVikings", "", "", "@Back", "", "", "");
            // A search left by Back leaves the main menu active with no Bolt network running.
            Assert.True(Menu<MainMenu>.Instance.IsActive && !BoltNetwork.IsRunning);
            _Play("@QuickMatch", "@QuickBossVsVikings", "", "", "", "@Back", "", "", "", "@QuickMatch", "@QuickBossVsVikings");
            // The search not left ends in a lobby holding more than one mimic.
            Assert.True(Host.RunUntil(() => _InLobby && GameManagers.Room.FindPlayers(p => p.Description.isMimic).Count > 1, 60 * 30));
            Assert.Empty(_exceptions);
            _Play("@Pause", "@MainMenu");
            _OpenMatchList();
            // The guest hosts a Boss vs Vikings session named Quinn, which the next quick match
            // finds and tries to join.
            _Guest("host BossVsVikings Quinn");
            _Play("@Back", "@QuickMatch", "@QuickBossVsVikings");
            // After that join fails, the host starts its own server with mimics in the lobby.
            Assert.True(Host.RunUntil(() => BoltNetwork.IsServer && _InLobby && GameManagers.Room.FindPlayers(p => p.Description.isMimic).Count > 0, 60 * 30));
            // The failed join of Quinn's session is logged, and the mode manager must not have
            // complained of a mode still active.
            Assert.Contains("Could not join session Quinn.410", _log);
            Assert.DoesNotContain("ModeManager has an active mode!", _log);
            Assert.True(GameManagers.Mimics.MimicsEnabled);
        }

        [Fact]
        public void AGameCreatedWithPrivacyOnRefusesAGuestWithoutItsKey()
        {
            _OpenMatchList();
            // The privacy toggle opens the key's screen; a key confirmed turns privacy on.
            _Play("@Privacy", "@Digit1Up", "@Confirm", "@CreateBossVsVikings");
            Assert.True(Host.RunUntil(() => _InLobby, 60 * 10));
            // The room started as master, meaning this process hosts it.
            Assert.True(((PhotonGameRoom)GameManagers.Room).StartedAsMaster);

            _Guest("join Stranger");
            // A guest joining without the key gets no client.
            Assert.Null(Guest.Client);
            // The host logs the refused key for this guest.
            Assert.Contains("Server: invalid key from client: !Stranger", _log);
        }

        /// <summary>From the match list, joins the session another process's host lists: nobody answers, the connect-failed panel shows.</summary>
        private void _JoinASessionNobodyHosts()
        {
            _OpenMatchList();
            // The guest lists a session named Bob that it never answers, so the JoinMatch button
            // appears in the list.
            _Guest("host BossVsVikings Bob");
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "JoinMatch"), 60 * 5));
            _Click("JoinMatch");
            // The panel must show before the callers' checks begin.
            Assert.True(Host.RunUntil(() => MatchListMenu.Instance.connectFailed.activeInHierarchy, 60 * 5));
        }

        [Fact]
        public void JoiningASessionNobodyHostsShowsTheConnectFailedPanel()
        {
            _JoinASessionNobodyHosts();
            // The failed join is logged once with the session's name.
            Assert.Contains(_log, m => m == "Could not join session Bob.410");
            // After the panel the start leaves no mode selected and hides the panel again.
            Assert.True(Host.RunUntil(() => GameState<GameStateMenu>.IsActive && GameManagers.ModeManager.SelectedMode == null
                && !MatchListMenu.Instance.connectFailed.activeInHierarchy, 60 * 10));
        }

        [Fact]
        public void AfterTheConnectFailedPanelBackKeepsTheListJoinableAndAGuestLeavingAMatchShowsTheRoomsEvents()
        {
            _JoinASessionNobodyHosts();
            // Back dismisses the panel; two seconds are then run so any leaving would have
            // happened.
            _Click("Back");
            Host.RunSeconds(2f);
            // The process stays a Bolt client and the list keeps its entries, so the same session
            // can be tried again.
            Assert.True(BoltNetwork.IsClient);
            Assert.NotEmpty(Object.FindObjectsOfType<MimicMatchListEntry>());
            _Click("JoinMatch");
            Assert.True(Host.RunUntil(() => MatchListMenu.Instance.connectFailed.activeInHierarchy, 60 * 5));
            // The second try failed the same way, giving two log lines, and no "JoinSession:" line
            // was ever logged.
            Assert.Equal(2, _log.Count(m => m == "Could not join session Bob.410"));
            Assert.DoesNotContain(_log, m => m.StartsWith("JoinSession:"));

            Assert.True(Host.RunUntil(() => MatchListMenu.Instance.IsActive
                && !MatchListMenu.Instance.connectFailed.activeInHierarchy, 60 * 10));
            // Creating a game from the same list afterwards still works; the host starts as master
            // with its match in SETUP.
            _Click("CreateBossVsVikings");
            Assert.True(Host.RunUntil(() => GameManagers.Room is PhotonGameRoom room && room.StartedAsMaster && GameManagers.Match != null
                && _State == MatchManager.State.SETUP, 60 * 10));
            Host.RunSeconds(2f);
            _Guest("join Ann");
            // A boss bot and a hero bot are added from the console before the guest readies.
            _Type("AddRandomBossBot", "AddRandomHeroBot");
            _Guest("ready");
            _Type("StopVoteTimer True");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            _Guest("leave");
            Host.RunFrames(2);
            // The guest leaving mid-match opens the room's events panel.
            Assert.True(Menu<RoomEventsPanel>.IsOpen());
            // Over the match's HUD, which stays active.
            Assert.True(Menu<GameHUD>.Instance.IsActive);
            // No menu lookup failed while the panel opened.
            Assert.Empty(_log.Where(m => m.StartsWith("[MENU] No")));
            _Type("EndGame 1");
            // Ending the match returns it to SETUP with the guest gone.
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.SETUP, 60 * 30));
        }
    }
}
