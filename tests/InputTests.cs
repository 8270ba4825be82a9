using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using Rewired.Data;
using TalviNix.DevCon;
using TalviNix.Input;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The game's input layer on the Rewired stand-in.</summary>
    public class InputTests
    {
        // Keyboard elements the tests press (the stand-in keyboard names them by number).
        private const int KeyJ = 30;
        private const int KeyK = 45;

        public InputTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
        }

        /// <summary>Rewired's data as the start's managers scene holds it, with the attack key bound if given.</summary>
        private static UserData _InputData(int attackKey = -1)
        {
            UserData data = TalviNix.Start.RewiredData.Create();
            if (attackKey >= 0)
            {
                data.AddBinding(ControllerType.Keyboard, RewiredConsts.Category.GameVikings, 0, RewiredConsts.Action.VikingAttack, attackKey);
            }
            return data;
        }

        /// <summary>Sets Rewired up as the managers scene's Rewired Input Manager object does.</summary>
        private static void _StartRewired(UserData data)
        {
            Host.RegisterScene("Managers", () =>
            {
                new GameObject("Rewired Input Manager").AddComponent<Rewired.InputManager>().userData = data;
            });
            Host.LoadScene("Managers");
            Host.Frame();
        }

        /// <summary>The managers scene's platform, console, Rewired and input objects.</summary>
        private static void _StartManagers(UserData data)
        {
            Host.RegisterScene("Managers", () =>
            {
                var platform = new GameObject("PlatformManager");
                platform.AddComponent<PlatformAPI>();
                platform.AddComponent<PlatformNetwork>();
                platform.AddComponent<PlatformUsers>();
                platform.AddComponent<PlatformStorage>();
                platform.AddComponent<PlatformAchievements>();
                platform.AddComponent<PlatformManager>();
                new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
                new GameObject("DevConsole").AddComponent<DevConsole>().consoleCanvas = new GameObject("Console").AddComponent<Canvas>();
                var rewired = new GameObject("Rewired Input Manager");
                rewired.AddComponent<Rewired.InputManager>().userData = data;
                rewired.AddComponent<RewiredUserData_PlatformStorage>();
                new GameObject("InputManager").AddComponent<InputManager>();
                var glyphs = new GameObject("GlyphTableManager").AddComponent<GlyphTableManager>();
                glyphs.tables = new[] { new GlyphTableManager.InputModeGlyphTable { type = ControllerType.Keyboard, table = ScriptableObject.CreateInstance<GlyphTable>() } };
                // Keyboard glyphs are numbered as the keys are.
                var keyboardGlyphs = ScriptableObject.CreateInstance<ControllerGlyphMap>();
                keyboardGlyphs.controllerType = ControllerType.Keyboard;
                keyboardGlyphs.directIdMapping = true;
                glyphs.glyphMaps = new[] { keyboardGlyphs };
            });
            Host.LoadScene("Managers");
            Host.RunFrames(3);
        }

        [Fact]
        public void ObjectsHiddenForPadsShowWithTheKeyboardAndHideOncePadIsUsed()
        {
            _StartRewired(new UserData());
            var prompt = new GameObject("KeyboardPrompt");
            var holder = new GameObject("Enabler");
            holder.SetActive(false);
            var enabler = holder.AddComponent<ActiveControllerObjectEnabler>();
            enabler.objectsToHide = new[] { prompt };
            enabler.hideForControllerType = ControllerType.Joystick;
            holder.SetActive(true);
            Assert.True(prompt.activeSelf);

            var pad = ReInput.controllers.ConnectJoystick(System.Guid.Empty);
            pad.SetElementValue(6, 1f);
            Host.Frame();
            Assert.False(prompt.activeSelf);

            ReInput.controllers.Keyboard.SetElementValue(32, 1f);
            Host.Frame();
            Assert.True(prompt.activeSelf);
        }

        [Fact]
        public void InputManagerFinishesRewiredSetUpAndSharesPadsWithTheSystemPlayer()
        {
            _StartManagers(_InputData());

            var input = InputManager.Instance;
            Assert.Same(ReInput.players.GetPlayer(RewiredConsts.Player.Player6), input.KeyboardAndMousePlayer);
            var pad = ReInput.controllers.ConnectJoystick(System.Guid.Empty);
            Host.Frame();
            Assert.Same(ReInput.players.GetPlayer(RewiredConsts.Player.Player0), input.GetAssignedPlayer(pad));
            Assert.True(ReInput.players.SystemPlayer.controllers.ContainsController(pad));
        }

        [Fact]
        public void ARemapOnTheControlsTabBindsTheNewKeyForThePlayer()
        {
            ControlsSettingsMapping tab;
            var attack = _RemapAttackFromJToK(out tab);

            Assert.Equal("<sprite=" + KeyK + ">", attack.GetDisplayedText());
            Assert.True(_AttackOn(KeyK));
            Assert.False(_AttackOn(KeyJ));
        }

        [Fact]
        public void SavedControlMapsBringTheRemapBackAfterARestart()
        {
            ControlsSettingsMapping tab;
            _RemapAttackFromJToK(out tab);
            byte[] saved = ((RewiredUserData_PlatformStorage)ReInput.userDataStore).GetBytesFromData();

            Host.Boot();
            _StartManagers(_InputData(KeyJ));
            ((RewiredUserData_PlatformStorage)ReInput.userDataStore).UpdateSaveFromBytes(saved);

            Assert.True(_AttackOn(KeyK));
            Assert.False(_AttackOn(KeyJ));
        }

        [Fact]
        public void ResettingThePageBringsTheDefaultKeyBack()
        {
            ControlsSettingsMapping tab;
            var attack = _RemapAttackFromJToK(out tab);

            tab.BtnResetPage();

            Assert.Equal("<sprite=" + KeyJ + ">", attack.GetDisplayedText());
            Assert.True(_AttackOn(KeyJ));
        }

        /// <summary>Starts with VikingAttack on J, clicks its keyboard row and presses K.</summary>
        private static ControlsMappingEntry _RemapAttackFromJToK(out ControlsSettingsMapping tab)
        {
            _StartManagers(_InputData(KeyJ));
            tab = _ControlsTab("GameVikings");
            var attack = tab.keyboardParent.GetComponentsInChildren<ControlsMappingEntry>().Single(e => e.actionName == "VikingAttack");

            attack.button.onClick.Invoke();
            Host.RunSeconds(0.2f);
            ReInput.controllers.Keyboard.SetElementValue(KeyK, 1f);
            Host.Frame();
            ReInput.controllers.Keyboard.SetElementValue(KeyK, 0f);
            Host.Frame();
            return attack;
        }

        /// <summary>Whether the keyboard-and-mouse player attacks while only this key is held.</summary>
        private static bool _AttackOn(int key)
        {
            var keyboard = ReInput.controllers.Keyboard;
            keyboard.SetElementValue(key, 1f);
            Host.Frame();
            bool attacks = InputManager.Instance.KeyboardAndMousePlayer.GetButton("VikingAttack");
            keyboard.SetElementValue(key, 0f);
            Host.Frame();
            return attacks;
        }

        /// <summary>A controls-mapping tab set up for one category, with its rebinding popup in the menus.</summary>
        private static ControlsSettingsMapping _ControlsTab(string category)
        {
            var entry = _Asset("Entry").AddComponent<ControlsMappingEntry>();
            entry.gameObject.AddComponent<TextMeshProUGUI>();
            entry.button = entry.gameObject.AddComponent<Button>();

            var menu = new GameObject("MappingPupupMenu").AddComponent<MappingPupupMenu>();
            menu.keyboardImage = new GameObject("Keyboard");
            menu.joystickImage = new GameObject("Joystick");
            menu.countdownFill = new GameObject("Fill").AddComponent<Image>();
            menu.actionNameText = new GameObject("Action").AddComponent<TextMeshProUGUI>();
            menu.mapMessageText = new GameObject("Message").AddComponent<TextMeshProUGUI>();
            menu.mapEntry = Object.Instantiate(entry);
            new GameObject("MenuManager").AddComponent<MenuManager>();

            var tab = new GameObject("ControlsTab").AddComponent<ControlsSettingsMapping>();
            tab.mappingCategory = category;
            tab.entry = entry;
            tab.namePrefab = _Asset("Name").AddComponent<TextMeshProUGUI>();
            tab.spacer = _Asset("Spacer").AddComponent<RectTransform>();
            tab.keyboardParent = new GameObject("Keyboard").AddComponent<RectTransform>();
            tab.joyParent = new GameObject("Joystick").AddComponent<RectTransform>();
            tab.nameParent = new GameObject("Names").AddComponent<RectTransform>();
            tab.fullAxisActions = new string[0];
            tab.splitAxisActions = new string[0];
            tab.excludedGlobalUIActions = new string[0];
            tab.Setup(0);
            return tab;
        }

        private static GameObject _Asset(string name)
        {
            return Host.NewAsset(name);
        }
    }
}
