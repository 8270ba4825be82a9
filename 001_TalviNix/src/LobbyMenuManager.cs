/*
 * Runs the lobby scene's menu flow and, on the match master, keeps empty room slots filled with
 * bots. Start hides any open menus, then shows the awards menu or the lobby menu depending on the
 * match result, and later match state changes swap between them. Update polls the autobot setting
 * every frame to start or stop RolloutRoutine. _autobotsRunning is shared by Update and the
 * coroutine so that one rollout runs at a time. Static console commands, reachable through the dev
 * console provider registered in Start, add or remove bots by name, faction or slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Network;
using TalviNix.UI;
using TalviNix.DevCon;

namespace TalviNix
{
    public class LobbyMenuManager : MenuManager
    {
        [Header("Autobots")]
        public float botRolloutDelay = 0.5f;
        /// <summary>
        /// True while a rollout coroutine counts as active. Update reads it so it does not restart
        /// the routine every frame, and RolloutRoutine clears it when it exits.
        /// </summary>
        private bool _autobotsRunning;
        protected Coroutine _autobotsRoutine;

        /// <summary>
        /// Read fresh on every access, so changing the match parameter takes effect on the next
        /// Update and also ends the RolloutRoutine outer loop.
        /// </summary>
        public bool EnableAutoBots { get { return MatchMode.Parameters.AutobotsEnabled(); } }

        protected virtual void Start()
        {
            DevConsole.Instance.RegisterProvider(this);
            if (GameManagers.Match != null)
            {
                // Subscribed before the network check below, so state changes are still handled
                // when Start returns early. OnDestroy removes this handler.
                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
                //deactivate any already open menus.
                foreach (var menu in FindObjectsOfType<Menu>())
                {
                    menu.OnDeactivate();
                    menu.gameObject.SetActive(false);
                }
                // In online mode, a failed platform network check returns before either menu is
                // shown, so every menu stays closed.
                if (GameManagers.ModeManager.IsOnlineMode())
                {
                    if(!PhotonConnectionManager.Instance.CheckPlatformNetwork())
                        return;
                }

                //don't start the lobby or mmenu if we are in results
                if (GameManagers.Match.Mode.Result != MatchMode.MatchResult.NONE)
                    SimpleMenu<AwardsMenu>.Show();
                else
                    SimpleMenu<LobbyMenu>.Show();
            }
        }
        protected override void OnDestroy()
        {
            // Mirrors the registrations made in Start, so neither the console nor the match event
            // keeps a reference to this destroyed object.
            DevConsole.Instance.UnregisterProvider(this);
            base.OnDestroy();
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }
        }

        protected virtual void Update()
        {
            // Only the master drives bots. With autobots on, the routine starts once and the flag
            // blocks restarts; with autobots off, a running routine is stopped. If RolloutRoutine
            // exits by itself and clears the flag, the next frame starts it again. Outside SETUP
            // and VOTE it is therefore relaunched after each botRolloutDelay check.
            if (GameManagers.Match != null && GameManagers.Match.IsMaster())
            {
                if (EnableAutoBots)
                {
                    if (_autobotsRunning)
                        return;

                    if (_autobotsRoutine != null)
                        StopCoroutine(_autobotsRoutine);
                    _autobotsRoutine = StartCoroutine(RolloutRoutine());
                    _autobotsRunning = true;
                }
                else
                {
                    if (!_autobotsRunning)
                        return;

                    if (_autobotsRoutine != null)
                        StopCoroutine(_autobotsRoutine);
                    _autobotsRunning = false;
                }
            }

            // Losing the room or the match stops the rollout whether or not this client is master,
            // because the coroutine reads both.
            if (GameManagers.Room == null || GameManagers.Match == null)
            {
                if (_autobotsRoutine != null)
                    StopCoroutine(_autobotsRoutine);
                _autobotsRunning = false;
            }
        }

        /// <summary>
        /// Removes the bots of one faction, or every bot when faction is 2. For example, 2 matches
        /// all bots, while 0 keeps only bots whose Faction cast to int equals 0.
        /// </summary>
        public void RemoveBots(int faction)
        {
            //only for master and not for mimics
            if (!GameManagers.Match.IsMaster() || GameManagers.Mimics.MimicsEnabled)
            {
                return;
            }

            //get all the bots
            var botPlayers = GameManagers.Room.FindPlayers((p)=>{return p.IsBot() && (faction != 2 ? (int)p.Faction == faction : true);});
            for (int i = botPlayers.Count - 1; i >= 0; i--)
            {
                GameManagers.Room.PlayerLeave(botPlayers[i]);
            }

        }

        /// <summary>
        /// Joins a local player for an input id and faction, unless that input already has a local
        /// player of that faction. In online mode it picks the character whose avatar matches
        /// progression when the progression faction equals playerType. Otherwise characterDesc
        /// stays null and the join goes ahead without one.
        /// </summary>
        public void AssignNextPlayer(int localInputId, PlayerFaction playerType) 
        {
            if (GameManagers.Room.FindLocalPlayer(p => p.Faction == playerType && GameManagers.Room.IsLocal(p) && p.Description.localId == localInputId) != null)
                // input already taken
                return;

            PlayerDescription localPlayerDesc = null;
            CharacterDescription characterDesc = null;

            //load in the character the player last was when playing campaign
            if (GameManagers.ModeManager.IsOnlineMode())
            {
                // Level 0 is passed here. A null or empty list logs an error and aborts before any
                // player joins.
                var allPlayable = GameManagers.Characters.GetAllPlayableCharacters(playerType, 0);
                if (allPlayable == null || allPlayable.Length == 0)
                {
                    Debug.LogError("No suitable PlayableCharacterDescription found");
                    return;
                }

                if (Progression.ProgressionManager.CurrentFaction == playerType)
                {
                    var targetChar = System.Array.Find(allPlayable, p => p.characterDescription.avatarId == Progression.ProgressionManager.CurrentAvatarType);
                    if (targetChar != null)
                        characterDesc = targetChar.characterDescription;
                }
            }

            AddLocalPlayer();

            // Local function that captures the locals above. localPlayerDesc is still null on this
            // path, so a new description is always built, using the local PlayFab id, or null when
            // no PlayFab manager exists.
            void AddLocalPlayer()
            {
                if (localPlayerDesc == null)
                {
                    localPlayerDesc = new PlayerDescription()
                    {
                        localId = localInputId,
                        playFabId = GameManagers.PlayFab?.GetLocalPlayFabID()
                    };
                }
                GameManagers.Room.PlayerJoin(localPlayerDesc, playerType, -1, characterDesc, null);
            }

        }

        /// <summary>
        /// Adds one bot per pass, filling empty BOSS slots before HERO slots. Each pass waits
        /// botRolloutDelay and stops if the match has left SETUP and VOTE. Example: two free boss
        /// slots and three free hero slots give boss, boss, hero, hero, hero, about 0.5 seconds
        /// apart. When only slots of other factions are free, the inner loop keeps waiting without
        /// adding anything.
        /// </summary>
        IEnumerator RolloutRoutine()
        {
            while (EnableAutoBots)
            {
                while (GameManagers.Room.GetSlotsCount(s => s.player == null && !s.blockedSlot) > 0)
                {
                    yield return new WaitForSeconds(botRolloutDelay);
                    var state = GameManagers.Match.GetState();
                    if (state != MatchManager.State.SETUP && state != MatchManager.State.VOTE)
                    {
                        _autobotsRunning = false;
                        yield break;
                    }

                    if (GameManagers.Room.GetSlotsCount(s => s.Faction == PlayerFaction.BOSS && s.player == null) > 0)
                    {
                        AddRandomBossBot();
                        // The break leaves only the inner loop. The WaitUntil below returns at
                        // once while any slot is still empty, so the next bot follows after
                        // another delay.
                        break;
                    }
                    if (GameManagers.Room.GetSlotsCount(s => s.Faction == PlayerFaction.HERO && s.player == null) > 0)
                    {
                        AddRandomHeroBot();
                        break;
                    }
                }

                // Wait for one to drop
                yield return new WaitUntil(() => GameManagers.Room.GetSlotsCount(s => s.player == null) > 0);

            }

            // Reached only when autobots are disabled; a yield break on a state change clears the
            // flag itself before leaving.
            _autobotsRunning = false;
        }

        /// <summary>
        /// RESET closes the loading screen and returns to the lobby unless the awards menu is open.
        /// RESYNC_LOAD closes the lobby. All other states are ignored.
        /// </summary>
        protected virtual void Match_OnStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.RESET:
                    {
                        //hide loading
                        if (Menu<LoadingScreenMenu>.Instance != null)
                            FadeMenu<LoadingScreenMenu>.Hide();

                        //lobby doesnt have to be shown - awards is taking over.
                        if (!Menu<AwardsMenu>.IsOpen())
                            SimpleMenu<LobbyMenu>.Show();
                        break;
                    }

                case MatchManager.State.RESYNC_LOAD:
                    {
                        //make sure lobby is closed so that leaveMenuinterface is visible
                        if (Menu<LobbyMenu>.Instance != null)
                            SimpleMenu<LobbyMenu>.Hide();
                        break;
                    }
            }

        }


        /// <summary>
        /// Console command that logs the display names of the hero and boss characters available at
        /// the given AI level.
        /// </summary>
        [ConsoleCmd]
        public static void GetPlayableBots(int aiLevel)
        {
            Debug.Log("\nHero Bots:");
            foreach (var obj in GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, aiLevel))
            {
                Debug.Log(obj.prettyName);
            }
            Debug.Log("\nBoss Bots:");
            foreach (var obj in GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.BOSS, aiLevel))
            {
                Debug.Log(obj.prettyName);
            }
        }
        /// <summary>
        /// Adds a hero bot picked at random from the characters for the configured hero bot level.
        /// </summary>
        [ConsoleCmd]
        public static void AddRandomHeroBot()
        {
            //guard for Lobby Scene
            if (GameManagers.Characters == null)
                return;

            int level = MatchMode.Parameters.GetBotsLevel(PlayerFaction.HERO);
            var chars = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, level);
            if (chars == null || chars.Length == 0)
            {
                Debug.LogError("No suitable PlayableCharacterDescription found");
                return;
            }
            // Random.Range with int arguments excludes the upper bound, so the index stays between
            // 0 and Length minus 1.
            GameManagers.Room.AddBotPlayer(chars[Random.Range(0, chars.Length)], level);
        }
        /// <summary>
        /// Adds boss bots in round-robin order over the boss character list.
        /// </summary>
        [ConsoleCmd]
        public static void AddRandomBossBot()
        {
            //guard for Lobby Scene
            if (GameManagers.Characters == null)
                return;

            int level = MatchMode.Parameters.GetBotsLevel(PlayerFaction.BOSS);
            var chars = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.BOSS, level);
            if (chars == null || chars.Length == 0)
            {
                Debug.LogError("No suitable PlayableCharacterDescription found");
                return;
            }
            // Clamping keeps the stored index valid if the list has shrunk since the last call.
            // Example with three characters: calls use indices 0, 1 and 2, then wrap to 0. If the
            // list later holds two entries while the index is 2, it is clamped to 1.
            _lastBossIdx = Mathf.Clamp(_lastBossIdx, 0, chars.Length - 1);
            GameManagers.Room.AddBotPlayer(chars[_lastBossIdx], level);
            _lastBossIdx = (_lastBossIdx + 1) % chars.Length;
        }
        /// <summary>
        /// Static, so the round-robin position survives this component being destroyed and
        /// recreated.
        /// </summary>
        static int _lastBossIdx;

        /// <summary>
        /// Adds the first boss whose display name contains nickName, ignoring case, and logs an
        /// error when no name matches.
        /// </summary>
        [ConsoleCmd]
        public static void AddBossBot(string nickName)
        {
            int level = MatchMode.Parameters.GetBotsLevel(PlayerFaction.BOSS);
            var chars = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.BOSS, level);
            if (chars == null || chars.Length == 0)
            {
                Debug.LogError("No suitable PlayableCharacterDescription found");
                return;
            }
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i].prettyName.ToLower().Contains(nickName.ToLower()))
                {
                    GameManagers.Room.AddBotPlayer(chars[i], level);
                    return;
                }
            }
            Debug.LogError("No such bot available");
        }

        /// <summary>
        /// Needs both a case-insensitive name substring match and an exact gadgetId match; the
        /// first hit wins.
        /// </summary>
        [ConsoleCmd]
        public static void AddVikingBot(string heroName, int gadgetId)
        {
            int level = MatchMode.Parameters.GetBotsLevel(PlayerFaction.HERO);

            var chars = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, level);
            if (chars == null || chars.Length == 0)
            {
                Debug.LogError("No suitable PlayableCharacterDescription found");
                return;
            }
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i].prettyName.ToLower().Contains(heroName.ToLower())
                    && chars[i].characterDescription.gadgetId == gadgetId)
                {
                    GameManagers.Room.AddBotPlayer(chars[i], level);
                    return;
                }
            }
            Debug.LogError("No such bot available");
        }

        /// <summary>
        /// heroName and gadgetName must both appear, ignoring case, in the same display name.
        /// </summary>
        [ConsoleCmd]
        public static void AddHeroBot(string heroName, string gadgetName)
        {
            int level = MatchMode.Parameters.GetBotsLevel(PlayerFaction.HERO);

            var chars = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, level);
            if (chars == null || chars.Length == 0)
            {
                Debug.LogError("No suitable PlayableCharacterDescription found");
                return;
            }
            for (int i = 0; i < chars.Length; i++)
            {
                if (
                 chars[i].prettyName.ToLower().Contains(heroName.ToLower())
                 && chars[i].prettyName.ToLower().Contains(gadgetName.ToLower())
                )
                {
                    GameManagers.Room.AddBotPlayer(chars[i], level);
                    return;
                }
            }
            Debug.LogError("No such bot available");
        }
        /// <summary>
        /// Removes the bot in the given slot through the room manager.
        /// </summary>
        [ConsoleCmd]
        public static void RemoveBotSlot(int slotId)
        {
            GameManagers.Room.RemoveBotPlayer(slotId);
        }
    }

}
