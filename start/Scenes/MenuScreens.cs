/*
 * Builds the main menu's screens in code, one public factory per screen. Each factory gets the
 * screen component and its root object from Screens.Menu. It then creates named children with the
 * component types the screen needs through SceneContent.Child, stores them in the screen's fields,
 * and wires buttons to the screen's handlers through Screens.Button. Every screen also gets a
 * Screens.Back button. Templates that a screen clones (region rows, leaderboard entries, category
 * and item buttons) are built once and stored as fields, and TournamentMenu also gives the prize
 * items blank icons.
 */
using System.Collections.Generic;
using System.Linq;
using TalviNix.Inventory;
using TalviNix.Render;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The prefabs of the screens the main menu's buttons open (the main menu manager makes each from its list): the
    /// fields their code dereferences, blank art, text components that keep their text, and a button for each of their
    /// handlers, wired as the prefab's author wires it in the editor (a persistent listener: Instantiate copies it onto
    /// the copy). Buttons that open screens made elsewhere (input, online, streamer, Valhalla) are in place and wired.
    /// The data they read is in data/menus.json (region codes, credits and help texts) and data/customization.json (the
    /// characters' customization categories and elements, the cosmetics' blueprints).
    /// </summary>
    public static class MenuScreens
    {
        /// <summary>
        /// Returns the named child's legacy UnityEngine.UI.Text, for fields typed as Text rather
        /// than the type Screens.Text gives; the child is created with that component, so
        /// GetComponent finds it.
        /// </summary>
        public static Text LegacyText(GameObject parent, string name)
            => SceneContent.Child(parent, name, typeof(Text)).GetComponent<Text>();

        /// <summary>
        /// The maximum is set before the minimum so that, for ranges above the default 0..1 such as
        /// the gamma's 50..300, the minimum never exceeds the maximum between the two assignments.
        /// </summary>
        private static Slider _Slider(GameObject parent, string name, float min, float max)
        {
            var slider = SceneContent.Child(parent, name, typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = max;
            slider.minValue = min;
            return slider;
        }

        /// <summary>
        /// Local play (the game opens it as PlayMenu.Show(false)): a button per local mode (OnLocal with its index; the
        /// menu hides those not owned), the privacy state.
        /// </summary>
        public static PlayMenu PlayMenu()
        {
            var menu = Screens.Menu<PlayMenu>(out GameObject prefab);
            // The title carries both a TextMeshProUGUI and a LocalizedText; the menu keeps only
            // the LocalizedText.
            GameObject title = SceneContent.Child(prefab, "Title", typeof(TextMeshProUGUI), typeof(LocalizedText));
            menu.titleText = title.GetComponent<LocalizedText>();
            menu.onlinePlayOptions = SceneContent.Child(prefab, "OnlineOptions");
            menu.localPlayOptions = SceneContent.Child(prefab, "LocalOptions");
            menu.privacyCheckmark = SceneContent.Child(prefab, "PrivacyCheckmark");
            // Made under the online options rather than the root, so it is inactive whenever that
            // object is.
            menu.privacySettingsButton = SceneContent.Child(menu.onlinePlayOptions, "PrivacySettings");
            // The same RegionCodes asset that RegionSelectMenu gives its menu.
            menu.codesConfig = GameData.Asset<RegionCodesConfig>("RegionCodes");
            menu.regionButtonText = LegacyText(menu.onlinePlayOptions, "RegionText");
            menu.lockedImage = SceneContent.Child(prefab, "Locked", typeof(Image)).GetComponent<Image>();
            // Local modes are every GameModeInfo that is neither a CampaignInfo nor online, in
            // GameData's order: [campaign, local A, online B, local C] keeps [A, C], so A's button
            // passes 0 to OnLocal and sits at modeButtons[0].
            var modes = GameData.All<GameModeInfo>().FindAll(i => !(i is CampaignInfo) && !i.online);
            menu.modeButtons = new PlayMenu.ModeButton[modes.Count];
            for (int i = 0; i < modes.Count; i++)
            {
                // The button's child name is the mode's name with every "Item_" removed (Replace
                // takes out all occurrences, not just a prefix), so a mode named Item_Duel gets
                // the child Duel.
                menu.modeButtons[i] = new PlayMenu.ModeButton
                {
                    button = Screens.Button(menu.localPlayOptions, modes[i].name.Replace("Item_", ""), menu.OnLocal, i).gameObject,
                    modeInfo = modes[i],
                };
            }
            Screens.Back(menu);
            return menu;
        }

        /// <summary>The main menu's settings: settings, credits, help, quit.</summary>
        public static MainMenuPauseMenu MainMenuPauseMenu()
        {
            var menu = Screens.Menu<MainMenuPauseMenu>(out GameObject prefab);
            // Each button calls the pause menu's handler of the same topic with no argument.
            Screens.Button(prefab, "Settings", menu.OnSettings);
            Screens.Button(prefab, "Credits", menu.OnCredits);
            Screens.Button(prefab, "Help", menu.OnHelp);
            Screens.Button(prefab, "Quit", menu.OnQuit);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>
        /// The settings hub keeps only the build id text; its eight buttons need no field, since
        /// each is wired straight to the menu's handler for its topic.
        /// </summary>
        public static SettingsMenu SettingsMenu()
        {
            var menu = Screens.Menu<SettingsMenu>(out GameObject prefab);
            menu.buildId = LegacyText(prefab, "BuildId");
            Screens.Button(prefab, "Privacy", menu.BtnOnPrivacy);
            Screens.Button(prefab, "Input", menu.BtnOnInput);
            Screens.Button(prefab, "Audio", menu.BtnOnAudio);
            Screens.Button(prefab, "Video", menu.BtnOnVideo);
            Screens.Button(prefab, "Help", menu.BtnOnHelp);
            Screens.Button(prefab, "Reset", menu.BtnOnReset);
            Screens.Button(prefab, "Region", menu.BtnOnRegion);
            Screens.Button(prefab, "Streamer", menu.BtnOnStreamer);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>The four volume sliders (0..1), which the menu wires itself.</summary>
        public static AudioSettingsMenu AudioSettingsMenu()
        {
            var menu = Screens.Menu<AudioSettingsMenu>(out GameObject prefab);
            // All four sliders share the range 0..1; only the master slider's child name,
            // MasterVolume, differs from its field, volumeSlider.
            menu.volumeSlider = _Slider(prefab, "MasterVolume", 0f, 1f);
            menu.musicSlider = _Slider(prefab, "MusicVolume", 0f, 1f);
            menu.voiceSlider = _Slider(prefab, "VoiceVolume", 0f, 1f);
            menu.combatSlider = _Slider(prefab, "CombatVolume", 0f, 1f);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>Gamma (in hundredths) with its preview geometry, resolution, fullscreen and vsync, Apply.</summary>
        public static VideoSettingsMenu VideoSettingsMenu()
        {
            var menu = Screens.Menu<VideoSettingsMenu>(out GameObject prefab);
            // Apply is the only button given a handler here; the menu keeps its GameObject, not
            // the Button.
            menu.confirmButton = Screens.Button(prefab, "Apply", menu.OnApply).gameObject;
            // Hundredths: the range 50..300 stands for 0.5..3.0, so a slider value of 150 means a
            // gamma of 1.5.
            menu.gammaSlider = _Slider(prefab, "Gamma", 50f, 300f);
            // The preview is its own prefab from SceneContent.Prefab, not a child of the menu; the
            // next line dereferences its geometryCamera, so Screens.Fill must have set that field.
            var display = Screens.Fill(SceneContent.Prefab("GammaDisplay", typeof(GeometryDisplay)).GetComponent<GeometryDisplay>());
            display.geometryCamera.gameObject.AddComponent<GammaCorrection>();
            // The menu holds the preview's GameObject, not its GeometryDisplay.
            menu.gammaDisplay = display.gameObject;
            menu.resDropdown = SceneContent.Child(prefab, "Resolution", typeof(Dropdown)).GetComponent<Dropdown>();
            // Fullscreen and VSync are buttons with no handler; each keeps a Tick child, stored
            // beside it in the menu.
            menu.fullScreenSelectable = Screens.Button(prefab, "Fullscreen");
            menu.fullscreenTick = SceneContent.Child(menu.fullScreenSelectable.gameObject, "Tick");
            menu.vSyncSelectable = Screens.Button(prefab, "VSync");
            menu.vSyncTick = SceneContent.Child(menu.vSyncSelectable.gameObject, "Tick");
            Screens.Back(menu);
            return menu;
        }

        /// <summary>The privacy key's digits (ones first), each with its up and down buttons, and Confirm.</summary>
        public static GamePrivacyMenu GamePrivacyMenu()
        {
            var menu = Screens.Menu<GamePrivacyMenu>(out GameObject prefab);
            menu.joinBg = SceneContent.Child(prefab, "JoinBg");
            menu.hostBg = SceneContent.Child(prefab, "HostBg");
            // Four digits, Digit0 to Digit3, each a PasswordDigitInput with a legacy Display text.
            menu.digitInputs = new PasswordDigitInput[4];
            for (int i = 0; i < menu.digitInputs.Length; i++)
            {
                var digit = SceneContent.Child(prefab, "Digit" + i, typeof(PasswordDigitInput)).GetComponent<PasswordDigitInput>();
                digit.digitDisplay = LegacyText(digit.gameObject, "Display");
                // The up and down buttons pass +1 and -1 to the digit's own OnExternalChange, and
                // their names carry the index, so Digit2 holds Digit2Up and Digit2Down.
                Screens.Button(digit.gameObject, "Digit" + i + "Up", digit.OnExternalChange, 1);
                Screens.Button(digit.gameObject, "Digit" + i + "Down", digit.OnExternalChange, -1);
                menu.digitInputs[i] = digit;
            }
            Screens.Button(prefab, "Confirm", menu.OnConfirm);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>A row per region code of the data, cloned from the row template (a row shows "CODE - Name").</summary>
        public static RegionSelectMenu RegionSelectMenu()
        {
            var menu = Screens.Menu<RegionSelectMenu>(out GameObject prefab);
            menu.codesConfig = GameData.Asset<RegionCodesConfig>("RegionCodes");
            // The cast requires Entries to have a RectTransform; a plain Transform would throw
            // InvalidCastException here.
            menu.entriesParent = (RectTransform)SceneContent.Child(prefab, "Entries").transform;
            // The row template is made as a child of Entries. Its Row button calls the template's
            // own Toggle, and the Label sits under that button.
            GameObject row = SceneContent.Child(menu.entriesParent.gameObject, "RegionEntry", typeof(RegionSelectEntry));
            var entry = row.GetComponent<RegionSelectEntry>();
            entry.selectable = Screens.Button(row, "Row", entry.Toggle);
            entry.textTPro = Screens.Text(entry.selectable.gameObject, "Label");
            entry.tick = SceneContent.Child(row, "Tick");
            // Only the template's RegionSelectEntry is stored; its Tick is a sibling of Row, not
            // under it.
            menu.regionSelectEntryPrefab = entry;
            Screens.Back(menu);
            return menu;
        }

        /// <summary>
        /// Help: its pages (the help texts of the data) turned by Previous and Next, and the vikings' and the boss's
        /// help, whose buttons open their categories (HelpPages).
        /// </summary>
        public static HelpMenu HelpMenu()
        {
            var menu = Screens.Menu<HelpMenu>(out GameObject prefab);
            // menuTabs holds the vikings' help page at index 0 and the boss's at 1; Previous and
            // Next pass -1 and +1 to ChangeTab.
            menu.tabIndexText = Screens.Text(prefab, "PageIndex");
            menu.menuTabs = new[] { _HelpPage(prefab, "VikingsHelp"), _HelpPage(prefab, "BossHelp") };
            Screens.Button(prefab, "PreviousPage", menu.ChangeTab, -1);
            Screens.Button(prefab, "NextPage", menu.ChangeTab, 1);
            var vikings = SceneContent.Child(prefab, "VikingsCategories", typeof(HelpMenuVikings)).GetComponent<HelpMenuVikings>();
            // Category buttons get names but no handler. The vikings' button i lines up with
            // HelpPages' screen i, and the boss's button i with screen i + 4: Dice (2) and
            // HelpMenuBossDice (6).
            vikings.submenuButtons = new[] { "Movement", "Attack", "Rage", "Teamups" }.Select(n => Screens.Button(vikings.gameObject, n)).ToArray();
            var boss = SceneContent.Child(prefab, "BossCategories", typeof(HelpMenuBoss)).GetComponent<HelpMenuBoss>();
            boss.submenuButtons = new[] { "Bread", "Jack", "Dice", "Fortress", "Plunger" }.Select(n => Screens.Button(boss.gameObject, n)).ToArray();
            Screens.Back(menu);
            return menu;
        }

        /// <summary>
        /// A GrandTextMesh whose only content is the GrandTextMeshContent asset named like the page
        /// (VikingsHelp or BossHelp), written to its Text child; the page's GameObject is returned
        /// because menuTabs holds GameObjects.
        /// </summary>
        private static GameObject _HelpPage(GameObject parent, string name)
        {
            var page = SceneContent.Child(parent, name, typeof(GrandTextMesh)).GetComponent<GrandTextMesh>();
            page.contents = new List<GrandTextMeshContent> { GameData.Asset<GrandTextMeshContent>(name) };
            page.textOutput = Screens.Text(page.gameObject, "Text");
            return page.gameObject;
        }

        /// <summary>The help categories the vikings' and the boss's help open, each with its masks and Back.</summary>
        public static Menu[] HelpPages()
        {
            // The vikings' four categories come first, then the boss's five, each built the same
            // way by _HelpCategory.
            return new Menu[]
            {
                _HelpCategory<HelpMenuVikingsMovement>(), _HelpCategory<HelpMenuVikingsAttack>(), _HelpCategory<HelpMenuVikingsRage>(),
                _HelpCategory<HelpMenuVikingsTeamups>(), _HelpCategory<HelpMenuBossBread>(), _HelpCategory<HelpMenuBossJack>(),
                _HelpCategory<HelpMenuBossDice>(), _HelpCategory<HelpMenuBossFortress>(), _HelpCategory<HelpMenuBossPlunger>(),
            };
        }

        /// <summary>
        /// The constraint T : PreviewSubMenu&lt;T&gt; is what exposes previewMask, activeMask and
        /// backButton; the Button that Screens.Back returns is kept in backButton.
        /// </summary>
        private static T _HelpCategory<T>() where T : PreviewSubMenu<T>
        {
            var menu = Screens.Menu<T>(out GameObject prefab);
            menu.previewMask = SceneContent.Child(prefab, "PreviewMask", typeof(Image)).GetComponent<Image>();
            menu.activeMask = SceneContent.Child(prefab, "ActiveMask", typeof(Image)).GetComponent<Image>();
            menu.backButton = Screens.Back(menu);
            return menu;
        }

        /// <summary>The credits text of the data, scrolled over the menu's duration.</summary>
        public static CreditsMenu CreditsMenu()
        {
            var menu = Screens.Menu<CreditsMenu>(out GameObject prefab);
            // The chain is Fade (CanvasGroup), Scroll under it, Credits under Scroll and a Text
            // under Credits; parentRect is the scroll and childRect is the credits object's own
            // transform.
            menu.fadeCanvas = SceneContent.Child(prefab, "Fade", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            // As with Entries in RegionSelectMenu, Scroll and Credits must have RectTransforms or
            // these casts throw.
            menu.parentRect = (RectTransform)SceneContent.Child(menu.fadeCanvas.gameObject, "Scroll").transform;
            var text = SceneContent.Child(menu.parentRect.gameObject, "Credits", typeof(GrandTextMesh)).GetComponent<GrandTextMesh>();
            // The credits' only content is the GrandTextMeshContent asset named Credits.
            text.contents = new List<GrandTextMeshContent> { GameData.Asset<GrandTextMeshContent>("Credits") };
            text.textOutput = Screens.Text(text.gameObject, "Text");
            menu.grandText = text;
            menu.childRect = (RectTransform)text.transform;
            Screens.Back(menu);
            return menu;
        }

        public static QuitPromptMenu QuitPromptMenu()
        {
            var menu = Screens.Menu<QuitPromptMenu>(out GameObject prefab);
            Screens.Button(prefab, "Confirm", menu.OnConfirmExitMenu);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>Player status and news: the loading, network failure and buttons panels, loot, tournament, news.</summary>
        public static WelcomeMenu WelcomeMenu()
        {
            var menu = Screens.Menu<WelcomeMenu>(out GameObject prefab);
            // Both panels sit at the root beside the buttons panel, so they stay active when the
            // buttons panel is hidden.
            menu.loadingPanel = SceneContent.Child(prefab, "LoadingPanel");
            menu.networkFailPanel = SceneContent.Child(prefab, "NetworkFailPanel");
            // Their messages, by the ids the game shows for loading and a network failure (MessageOverlayMenu).
            _PanelText(menu.loadingPanel, "tournamentmenu_loading");
            _PanelText(menu.networkFailPanel, "network_message_networkdown");
            menu.buttonsPanel = SceneContent.Child(prefab, "ButtonsPanel");
            // UnclaimedLoot and EmptyLoot are children of the loot button, so they are inactive
            // whenever the button is.
            menu.lootButton = Screens.Button(menu.buttonsPanel, "Loot", menu.OnLootEnter);
            menu.unclaimedLootPanel = SceneContent.Child(menu.lootButton.gameObject, "UnclaimedLoot");
            menu.emptyLootPanel = SceneContent.Child(menu.lootButton.gameObject, "EmptyLoot");
            // The tournament button calls OnLeaderboardEnter and holds the Title and Description
            // texts, a Loading object and YourRank with its Rank text.
            menu.tournamentButton = Screens.Button(menu.buttonsPanel, "Tournament", menu.OnLeaderboardEnter);
            menu.tournamentTitle = Screens.Text(menu.tournamentButton.gameObject, "Title");
            menu.tournamentDesc = Screens.Text(menu.tournamentButton.gameObject, "Description");
            menu.loadingTextObj = SceneContent.Child(menu.tournamentButton.gameObject, "Loading");
            menu.yourRankObject = SceneContent.Child(menu.tournamentButton.gameObject, "YourRank");
            menu.rankText = Screens.Text(menu.yourRankObject, "Rank");
            menu.announcementButton = Screens.Button(menu.buttonsPanel, "Announcements", menu.OnAnnouncementEnter);
            menu.announcementDesc = Screens.Text(menu.announcementButton.gameObject, "Description");
            // Back is given the buttons panel as its parent instead of the root, so it is inactive
            // whenever that panel is.
            Screens.Back(menu, parent: menu.buttonsPanel);
            return menu;
        }

        /// <summary>
        /// Gives the panel a Message child with a TextMeshProUGUI and a LocalizedText, and sets the
        /// LocalizedText's string id.
        /// </summary>
        private static void _PanelText(GameObject panel, string id)
            => SceneContent.Child(panel, "Message", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>()
                .localizedStringID = id;

        public static NewsMenu NewsMenu()
        {
            var menu = Screens.Menu<NewsMenu>(out GameObject prefab);
            // One announcement is shown at a time; Previous and Next call the menu's handlers with
            // no argument.
            menu.bigTextTitle = Screens.Text(prefab, "Title");
            menu.bigTextDate = Screens.Text(prefab, "Date");
            menu.bigTextContent = Screens.Text(prefab, "Content");
            menu.pageNumberText = Screens.Text(prefab, "Page");
            Screens.Button(prefab, "Previous", menu.PrevAnnouncement);
            Screens.Button(prefab, "Next", menu.NextAnnouncement);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>The tournament's rules, prizes and leaderboard (rows cloned from the entry template).</summary>
        public static TournamentMenu TournamentMenu()
        {
            var menu = Screens.Menu<TournamentMenu>(out GameObject prefab);
            GameObject board = SceneContent.Child(prefab, "Leaderboard");
            // The row template is the Entry child of Leaderboard, with Rank, Name and Score texts;
            // the Loading and Stat texts are its siblings.
            var entry = SceneContent.Child(board, "Entry", typeof(Leaderboard_Entry)).GetComponent<Leaderboard_Entry>();
            entry.rankText = Screens.Text(entry.gameObject, "Rank");
            entry.nameText = Screens.Text(entry.gameObject, "Name");
            entry.scoreText = Screens.Text(entry.gameObject, "Score");
            menu.leaderboardEntryPrefab = entry;
            menu.loadingText = Screens.Text(board, "Loading");
            menu.statName = Screens.Text(board, "Stat");
            // Three prize slots, first to third, each built by _Prize.
            menu.firstPrize = _Prize(prefab, "FirstPrize");
            menu.secondPrize = _Prize(prefab, "SecondPrize");
            menu.thirdPrize = _Prize(prefab, "ThirdPrize");
            menu.tournamentTitle = Screens.Text(prefab, "Title");
            menu.tournamentDescription = Screens.Text(prefab, "Description");
            menu.timeLeftText = Screens.Text(prefab, "TimeLeft");
            menu.durationDateText = Screens.Text(prefab, "Duration");
            Screens.Back(menu);
            // Art is blank: the items the title's tournament gives as prizes (data/services.json) have blank icons of their
            // names, which the prizes show.
            var rules = JsonUtility.FromJson<StatsAndAwards.TournamentRulesDataToken>(PlayFab.Hosting.TitleData.Tournament.Rules);
            List<ItemInfo> items = GameData.All<ItemInfo>();
            // Every prize of every level is visited, so an item given at several levels gets a new
            // blank sprite each time and keeps the last: with levels [A] and [A, B], A's icon is
            // replaced twice and B's once.
            foreach (var prize in rules.prizeData.SelectMany(level => level.prizes))
            {
                // Each prize's itemId must equal some ItemInfo's id; otherwise Find returns null,
                // the next line throws NullReferenceException, and the menu is never returned.
                ItemInfo item = items.Find(i => i.id == prize.itemId);
                item.icon = Screens.BlankSprite();
                item.icon.name = item.name;
            }
            return menu;
        }

        private static HudExtraIcon _Prize(GameObject parent, string name)
        {
            // The Image and the HudExtraIcon share one object, so image points at the component
            // beside the icon; Quantity is a child text.
            var icon = SceneContent.Child(parent, name, typeof(Image), typeof(HudExtraIcon)).GetComponent<HudExtraIcon>();
            icon.image = icon.GetComponent<Image>();
            icon.extraNumber = Screens.Text(icon.gameObject, "Quantity");
            return icon;
        }

        /// <summary>The code's entry panel (the field opened by EnterCode, Submit) and the message panel.</summary>
        public static SecretCodeMenu SecretCodeMenu()
        {
            var menu = Screens.Menu<SecretCodeMenu>(out GameObject prefab);
            // EnterCode is a button with no handler, and its Code child is a legacy Text; the
            // UIInputField CodeField sits beside it, and Submit calls BtnConfirm.
            menu.enterCodePanel = SceneContent.Child(prefab, "EnterCodePanel");
            menu.inputButton = Screens.Button(menu.enterCodePanel, "EnterCode");
            menu.inputText = LegacyText(menu.inputButton.gameObject, "Code");
            menu.inputField = SceneContent.Child(menu.enterCodePanel, "CodeField", typeof(UIInputField)).GetComponent<UIInputField>();
            menu.submitButton = Screens.Button(menu.enterCodePanel, "Submit", menu.BtnConfirm);
            // Back goes in the entry panel and its Button is kept; the message panel and its text
            // sit at the root.
            menu.backButton = Screens.Back(menu, parent: menu.enterCodePanel);
            menu.messagePanel = SceneContent.Child(prefab, "MessagePanel");
            menu.messageText = Screens.Text(menu.messagePanel, "Message");
            return menu;
        }

        public static ReplayCampaignMenu ReplayCampaignMenu()
        {
            var menu = Screens.Menu<ReplayCampaignMenu>(out GameObject prefab);
            Screens.Button(prefab, "Replay", menu.Replay);
            Screens.Back(menu);
            return menu;
        }

        /// <summary>
        /// The inventory: its tab bar (UIMenuTab) with the outfits page (a button per customization category of the
        /// current character, a button per element of the selected one, Unlock and Apply), the currency panel, the
        /// travel buttons and Back.
        /// </summary>
        public static InventoryMenu InventoryMenu()
        {
            var menu = Screens.Menu<InventoryMenu>(out GameObject prefab);
            // The tab bar is a UIMenuTab on the prefab's root object itself. Its navigation root
            // is Tabs under ParentPanel, whose Previous and Next pass -1 and +1 to OnChangeTab.
            var tabs = prefab.AddComponent<UIMenuTab>();
            menu.parentPanel = SceneContent.Child(prefab, "ParentPanel");
            tabs.navigationRoot = SceneContent.Child(menu.parentPanel, "Tabs");
            Screens.Button(tabs.navigationRoot, "PreviousTab", tabs.OnChangeTab, -1);
            Screens.Button(tabs.navigationRoot, "NextTab", tabs.OnChangeTab, 1);
            // The tab list holds one page, the outfits page, built in the same ParentPanel.
            tabs.tabs = new List<UIMenuTabPage> { _OutfitsPage(menu.parentPanel) };
            menu.buttonsPanel = SceneContent.Child(menu.parentPanel, "TravelButtons");
            // Valhalla and Jotunheim both call the same GoToProgression with no argument.
            menu.valhallaButton = Screens.Button(menu.buttonsPanel, "Valhalla", menu.GoToProgression);
            menu.jotunheimButton = Screens.Button(menu.buttonsPanel, "Jotunheim", menu.GoToProgression);
            menu.currencyPanel = SceneContent.Child(menu.parentPanel, "Currency", typeof(CurrencyPanel)).GetComponent<CurrencyPanel>();
            // The currency shown is the ItemInfo asset named Item_Shards, with its amount in the
            // Amount text.
            menu.currencyPanel.currencyItem = GameData.Asset<ItemInfo>("Item_Shards");
            menu.currencyPanel.textAmount = Screens.Text(menu.currencyPanel.gameObject, "Amount");
            // Back is made in ParentPanel, not at the root.
            Screens.Back(menu, parent: menu.parentPanel);
            return menu;
        }

        private static InventoryOutfitsPage _OutfitsPage(GameObject parent)
        {
            // The page is the Outfits child of ParentPanel: a Highlight, and a Panel holding the
            // templates and the selected element's details.
            var page = SceneContent.Child(parent, "Outfits", typeof(InventoryOutfitsPage)).GetComponent<InventoryOutfitsPage>();
            page.highlightRoot = SceneContent.Child(page.gameObject, "Highlight");
            page.displayPanel = SceneContent.Child(page.gameObject, "Panel");
            GameObject categories = SceneContent.Child(page.displayPanel, "Categories");
            // The vikings and the boss get separate category button templates, both children of
            // Categories.
            page.vikingCategoryMenuPrefab = _CategoryButton(categories, "VikingCategory");
            page.bossCategoryMenuPrefab = _CategoryButton(categories, "BossCategory");
            page.itemsPanel = SceneContent.Child(page.displayPanel, "Items");
            // The item template keeps Image, Button and SelectableElementHelper on one object, so
            // the helper's button and bkImage point at its own components. Border, Icon, New,
            // Applied and Selected are its children.
            GameObject item = SceneContent.Child(page.itemsPanel, "Item", typeof(Image), typeof(Button), typeof(Progression.SelectableElementHelper));
            var helper = item.GetComponent<Progression.SelectableElementHelper>();
            helper.button = item.GetComponent<Button>();
            helper.bkImage = item.GetComponent<Image>();
            helper.borderImage = SceneContent.Child(item, "Border", typeof(Image)).GetComponent<Image>();
            helper.image = SceneContent.Child(item, "Icon", typeof(Image)).GetComponent<Image>();
            helper.newItemFlag = SceneContent.Child(item, "New");
            helper.applied = SceneContent.Child(item, "Applied");
            helper.selected = SceneContent.Child(item, "Selected");
            page.itemButtonPrefab = item;
            page.elementLocalizedName = SceneContent.Child(page.displayPanel, "ElementName", typeof(TextMeshProUGUI), typeof(LocalizedText))
                .GetComponent<LocalizedText>();
            page.categoryName = LegacyText(page.displayPanel, "CategoryName");
            // Unlock calls OnUnlockItem and gets a UISelectableState on its object; the page keeps
            // that object, and the Cost text sits under it.
            Button unlock = Screens.Button(page.displayPanel, "Unlock", page.OnUnlockItem);
            unlock.gameObject.AddComponent<UISelectableState>();
            page.unlockButton = unlock.gameObject;
            page.unlockCost = Screens.Text(page.unlockButton, "Cost");
            // Apply calls OnApplyConfig, and the page keeps its object, not the Button.
            page.applyButton = Screens.Button(page.displayPanel, "Apply", page.OnApplyConfig).gameObject;
            page.unlockGodInfoTPro = Screens.Text(page.displayPanel, "RequiredFavor");
            return page;
        }

        /// <summary>A category's button (named by the category it shows once set up).</summary>
        private static CustomizationCategoryButton _CategoryButton(GameObject parent, string name)
        {
            // The Image, Button and category component share one object, so button points at the
            // Button beside the category component.
            GameObject go = SceneContent.Child(parent, name, typeof(Image), typeof(Button), typeof(CustomizationCategoryButton));
            var category = go.GetComponent<CustomizationCategoryButton>();
            category.button = go.GetComponent<Button>();
            // A persistent listener is serialized with the template, and Instantiate remaps its
            // target to the clone's own CustomizationCategoryButton, so each clone calls its own
            // OnClick.
            UnityEventTools.AddPersistentListener(category.button.onClick, category.OnClick);
            // Name is a legacy Text and Icon an Image; New and Active are plain objects.
            category.displayName = LegacyText(go, "Name");
            category.icon = SceneContent.Child(go, "Icon", typeof(Image)).GetComponent<Image>();
            category.newItemFlag = SceneContent.Child(go, "New");
            category.active = SceneContent.Child(go, "Active");
            return category;
        }
    }
}
