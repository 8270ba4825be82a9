using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The screens a versus lobby scene holds (Modes.Lobby): the lobby menu with a player slot for each room slot of
    /// the mode (the boss's or a hero's, each with the navigable panel it puts under the menu), the map selection,
    /// bots, emotes, boss info and awards menus (the lobby manager deactivates them and shows the lobby or the
    /// awards), and among the manager's prefabs the lobby's pause menu, the help and settings it opens and the invite menu. The buttons are
    /// named as the player calls them: on the lobby JoinViking, JoinBoss, Bots, AddBot, RemoveBots, BossInfo, Invite,
    /// Emote, CustomGame, Pause; on the bots screen AddVikingBot, AddBossBot, RemoveVikingBots, RemoveBossBots, Apply,
    /// Back; on the map selection VoteLeftUp, VoteRightUp, VoteLeftDown, VoteRightDown; on the awards Skip; on the
    /// pause menu MainMenu, Settings, Help, Resume.
    /// </summary>
    public static class LobbyScreens
    {
        public static void Add(SceneContent scene, MenuManager manager, GameModeInfo info)
        {
            _Thumbnails();
            _BossLobbyConfig();

            // One root: the screens reference one another (the bots screen's buttons the lobby, the awards' slots the
            // lobby's), as objects of one scene do.
            GameObject screens = scene.Add("LobbyScreens");
            LobbyMenu lobby = _LobbyMenu(screens, info);
            _MapSelectionMenu(screens);
            _BotsMenu(screens, lobby);
            Screens.Fill(SceneContent.Child(screens, "EmotesMenu", typeof(Canvas), typeof(EmotesMenu)).GetComponent<EmotesMenu>());
            Screens.Fill(SceneContent.Child(screens, "BossInfoMenu", typeof(Canvas), typeof(BossInfoMenu)).GetComponent<BossInfoMenu>());
            _AwardsMenu(screens, lobby);

            LobbyPauseMenu pause = Screens.Menu<LobbyPauseMenu>();
            Screens.Button(pause.gameObject, "MainMenu", pause.OnMainMenu);
            Screens.Button(pause.gameObject, "Settings", pause.OnSettings);
            Screens.Button(pause.gameObject, "Help", pause.OnHelp);
            Screens.Back(pause, "Resume");
            manager.menus.Add(pause);
            manager.menus.Add(PauseMenus.Help());
            manager.menus.AddRange(PauseMenus.Settings());
            // Made when the lobby's invite button (offered where the platform invites friends) opens it.
            InviteMenu invite = Screens.Menu<InviteMenu>();
            invite.friendEntryPrefab = SceneContent.Prefab("FriendEntry", typeof(FriendPanel));
            manager.menus.Add(invite);
        }

        /// <summary>The lobby menu, its slots (as the room's), cameras, panels and buttons.</summary>
        private static LobbyMenu _LobbyMenu(GameObject screens, GameModeInfo info)
        {
            GameObject go = SceneContent.Child(screens, "LobbyMenu", typeof(Canvas), typeof(LobbyMenu));
            var lobby = go.GetComponent<LobbyMenu>();
            lobby.cvScaler = Scaler(go);
            lobby.heroJoinButton = Screens.Button(go, "JoinViking", lobby.OnJoinHeroMouse).gameObject;
            lobby.bossJoinButton = Screens.Button(go, "JoinBoss", lobby.OnJoinBossMouse).gameObject;
            lobby.botsButtonRoot = SceneContent.Child(go, "BotsButton");
            Screens.Button(lobby.botsButtonRoot, "Bots", lobby.OnBotsMenu);
            lobby.addBotButton = Screens.Button(go, "AddBot", lobby.AddBot, (int)PlayerFaction.HERO).gameObject;
            lobby.removeBotButton = Screens.Button(go, "RemoveBots", lobby.RemoveBots, 2).gameObject;
            lobby.inviteButtonRoot = SceneContent.Child(go, "InviteButton");
            Screens.Button(lobby.inviteButtonRoot, "Invite", lobby.OnInvite);
            lobby.customGameButtonRoot = SceneContent.Child(go, "CustomGameButton");
            Screens.Button(lobby.customGameButtonRoot, "CustomGame", lobby.OnCustomGameOptions);
            lobby.emotesButton = Screens.Button(go, "Emote", lobby.OnEmote).gameObject;
            Screens.Button(go, "BossInfo", lobby.OnBossInfo);
            Screens.Button(go, "Pause", lobby.OnPause);
            // Back pauses, as the boss slot's menu action does (a seated player's own back leaves the slot).
            lobby.closeOnBack = false;
            UnityEventTools.AddPersistentListener(lobby.onBack, lobby.OnPause);
            lobby.speechBubblePrefab = Screens.Fill(SceneContent.Prefab("SpeechBubble", typeof(EmoteSpeechBubble)).GetComponent<EmoteSpeechBubble>());

            lobby.playerSlots = new LobbyPlayerSlot[info.roomSlotInfos.Length];
            for (int i = 0; i < lobby.playerSlots.Length; i++)
            {
                bool boss = info.roomSlotInfos[i].faction == PlayerFaction.BOSS;
                GameObject slotObject = SceneContent.Child(go, "Slot" + i, boss ? typeof(LobbyBossPlayerSlot) : typeof(LobbyHeroPlayerSlot));
                slotObject.transform.position = new Vector3(i * 2f - 4f, 0f, 5f);
                var slot = slotObject.GetComponent<LobbyPlayerSlot>();
                slot.navigablePanelPrefab = boss ? Panel<UIBossNavigablePanel>() : Panel<UIHeroNavigablePanel>();
                lobby.playerSlots[i] = Screens.Fill(slot);
            }
            return Screens.Fill(lobby);
        }

        /// <summary>A lobby screen's canvas scaler, laid out for 1920x1080.</summary>
        public static CanvasScaler Scaler(GameObject screen)
        {
            var scaler = screen.AddComponent<CanvasScaler>();
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            return scaler;
        }

        /// <summary>The panel a slot puts under the lobby menu: its texts, ready marks and navigable rows.</summary>
        public static GameObject Panel<T>() where T : UIPlayerNavigablePanel
        {
            GameObject prefab = SceneContent.Prefab(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup), typeof(T));
            Screens.Set(prefab.GetComponent<T>(), "_cvsGroup", prefab.GetComponent<CanvasGroup>());
            // The mouse player's ready button (the panel's submit, e.g. "@BossReady"; the keyboard's Return also joins as a hero).
            Screens.Set(prefab.GetComponent<T>(), "_submitButtons", Screens.Button(prefab,
                typeof(T) == typeof(UIBossNavigablePanel) ? "BossReady" : "VikingReady", prefab.GetComponent<T>().Submit));
            Screens.Fill(prefab.GetComponent<T>());
            return prefab;
        }

        /// <summary>The vote screen: its cameras, map places, ballots, a viking and a boss ballot icon, vote buttons.</summary>
        private static void _MapSelectionMenu(GameObject screens)
        {
            GameObject go = SceneContent.Child(screens, "MapSelectionMenu", typeof(Canvas), typeof(MapSelectionMenu));
            var menu = go.GetComponent<MapSelectionMenu>();
            menu.upLeftButton = Screens.Button(go, "VoteLeftUp", menu.BtnVoteLeftUp);
            menu.upRightButton = Screens.Button(go, "VoteRightUp", menu.BtnVoteRightUp);
            menu.downLeftButton = Screens.Button(go, "VoteLeftDown", menu.BtnVoteLeftDown);
            menu.downRightButton = Screens.Button(go, "VoteRightDown", menu.BtnVoteRightDown);
            menu.vikingIcons = new[] { Screens.Fill(SceneContent.Child(go, "VikingBallot", typeof(TextColorator)).GetComponent<TextColorator>()).gameObject };
            menu.bossIcons = new[] { Screens.Fill(SceneContent.Child(go, "BossBallot", typeof(TextColorator)).GetComponent<TextColorator>()).gameObject };
            menu.modifierPrefab = SceneContent.Child(go, "ModifierIcon", typeof(Image)).GetComponent<Image>();
            Screens.Fill(menu);
        }

        /// <summary>The bots screen: the AI level sliders (the boss's in its panel) and the bot buttons.</summary>
        private static void _BotsMenu(GameObject screens, LobbyMenu lobby)
        {
            GameObject go = SceneContent.Child(screens, "BotsMenu", typeof(Canvas), typeof(BotsMenu));
            var menu = go.GetComponent<BotsMenu>();
            menu.panelBoss = SceneContent.Child(go, "BossPanel");
            menu.bossAiLevel = SceneContent.Child(menu.panelBoss, "BossAiLevel", typeof(Slider)).GetComponent<Slider>();
            menu.vikingAiLevel = SceneContent.Child(go, "VikingAiLevel", typeof(Slider)).GetComponent<Slider>();
            Screens.Button(menu.panelBoss, "AddBossBot", lobby.AddBot, (int)PlayerFaction.BOSS);
            Screens.Button(menu.panelBoss, "RemoveBossBots", lobby.RemoveBots, (int)PlayerFaction.BOSS);
            Screens.Button(go, "AddVikingBot", lobby.AddBot, (int)PlayerFaction.HERO);
            Screens.Button(go, "RemoveVikingBots", lobby.RemoveBots, (int)PlayerFaction.HERO);
            Screens.Button(go, "Apply", menu.OnApply);
            Screens.Back(menu);
        }

        /// <summary>
        /// The awards: a slot for each lobby slot (the boss's or a hero's, standing where it stands, with the display
        /// panel it puts under the menu), the cameras and panels, and the skip button; back leaves it open (no back in its
        /// code: the awards end by their skip or the system player's submit).
        /// </summary>
        private static void _AwardsMenu(GameObject screens, LobbyMenu lobby)
        {
            GameObject go = SceneContent.Child(screens, "AwardsMenu", typeof(Canvas), typeof(AwardsMenu));
            var menu = go.GetComponent<AwardsMenu>();
            menu.cvScaler = Scaler(go);
            menu.skipButton = Screens.Button(go, "Skip", menu.SkipAwardSequence).gameObject;
            menu.closeOnBack = false;

            GameObject panel = SceneContent.Prefab("UILobbyDisplayPanel", typeof(RectTransform), typeof(CanvasGroup), typeof(UILobbyDisplayPanel));
            Screens.Set(panel.GetComponent<UILobbyDisplayPanel>(), "_cvsGroup", panel.GetComponent<CanvasGroup>());
            var display = panel.GetComponent<UILobbyDisplayPanel>();
            display.statsContentParent = (RectTransform)SceneContent.Child(panel, "Scores").transform;
            display.statsContentPrefab = Screens.Fill(SceneContent.Child(display.statsContentParent.gameObject, "ScoreLine",
                typeof(UILobbyDisplayStatsContent)).GetComponent<UILobbyDisplayStatsContent>());
            // The award's icon pops (its animation tells the panel when it ends; the scores are shown then).
            var pop = SceneContent.Child(panel, "PopIcon", typeof(Animator), typeof(AnimatorEventReceiver)).GetComponent<Animator>();
            pop.runtimeAnimatorController = MediaAssets.AnimatorController("AwardPop");
            MediaAssets.AddTriggerClip(pop.runtimeAnimatorController, "Pop", MediaAssets.AnimationClip("Pop", 0.5f, (0.4f, "AnimatorEvent", "PopMotionEnded")));
            Screens.Set(display, "_popIconAnim", pop);
            Screens.Fill(display);

            menu.awardSlots = new AwardPlayerSlotBase[lobby.playerSlots.Length];
            for (int i = 0; i < menu.awardSlots.Length; i++)
            {
                LobbyPlayerSlot lobbySlot = lobby.playerSlots[i];
                bool boss = lobbySlot is LobbyBossPlayerSlot;
                GameObject slotObject = SceneContent.Child(go, "AwardSlot" + i, boss ? typeof(AwardBossPlayerSlot) : typeof(AwardHeroPlayerSlot));
                slotObject.transform.position = lobbySlot.transform.position;
                var slot = slotObject.GetComponent<AwardPlayerSlotBase>();
                slot.displayPanelPrefab = panel;
                if (slot is AwardHeroPlayerSlot hero) hero.playerSlot = lobbySlot;
                else ((AwardBossPlayerSlot)slot).playerSlot = lobbySlot;
                menu.awardSlots[i] = Screens.Fill(slot);
            }
            Screens.Fill(menu);
        }

        /// <summary>Each arena's thumbnail, which the vote screen shows (blank).</summary>
        private static void _Thumbnails()
        {
            foreach (GameMapList list in GameData.All<GameMapList>())
            {
                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i].thumbnail == null) list[i].thumbnail = SceneContent.Prefab(list[i].name + "Thumbnail");
                }
            }
        }

        /// <summary>
        /// Each boss's lobby geometry (data/avatars.json), standing, upgraded and destroyed (the awards show the loser's):
        /// a model with its customization helper and animator.
        /// </summary>
        private static void _BossLobbyConfig()
        {
            foreach (AvatarLobbyConfigurationBoss config in GameData.All<AvatarLobbyConfigurationBoss>())
            {
                if (config.GetGeometry(0) != null) continue;
                GameObject lobby = SceneContent.Prefab(config.name + "Geometry", typeof(GeometryCustomizationHelper));
                SceneContent.Child(lobby, "Model", typeof(Animator));
                foreach (string stage in new[] { "geometryPrefab", "geometryPrefabUpgraded", "geometryPrefabDestroyed", "geometryPrefabUpgradedDestroyed" })
                    Screens.Set(config, stage, lobby);
            }
        }
    }
}
