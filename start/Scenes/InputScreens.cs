using System.Collections.Generic;
using TalviNix.UI;
using TMPro;
using UnityEngine.Hosting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The input screens. In the managers scene, a menu manager that persists across scenes holds the pad notification
    /// box and the pad assignment menu (placed under it, as the input manager opens them from any scene). In the main
    /// menu's list, the controls menu (the settings screen's Input button opens it) with its tabs: pad assignment,
    /// settings (sensitivity sliders, vibration, the XInput, invert Y and third-person flags) and a remapping tab for
    /// each game map (GameVikings, GameVikings3RDP, GameBoss: a row per action and device, their names, the page reset),
    /// and the popup shown while a row listens for its new element. Their fields' common values are in
    /// components.json; buttons are named as the player calls them.
    /// </summary>
    public static class InputScreens
    {
        /// <summary>The managers scene's persistent menu manager with the pad notification box and assignment menu.</summary>
        public static void AddSystemMenus(SceneContent scene)
        {
            GameObject manager = scene.Add("SystemMenuManager", typeof(MenuManager));
            manager.GetComponent<MenuManager>().persistent = true;

            GameObject box = SceneContent.Child(manager, "ControllerNotificationBox", typeof(Canvas), typeof(CanvasGroup), typeof(ControllerNotificationBox));
            var notification = box.GetComponent<ControllerNotificationBox>();
            notification.canvasGroup = box.GetComponent<CanvasGroup>();
            notification.portrait = SceneContent.Child(box, "Portrait", typeof(Image)).GetComponent<Image>();
            notification.background = SceneContent.Child(box, "Background", typeof(Image)).GetComponent<Image>();
            notification.disconnect = SceneContent.Child(box, "Disconnected");
            notification.connect = SceneContent.Child(box, "Connected");

            GameObject assign = SceneContent.Child(manager, "ControllerAssignMenu", typeof(Canvas), typeof(ControllerAssignMenu));
            var menu = assign.GetComponent<ControllerAssignMenu>();
            menu.playerSlotCard = SceneContent.Child(assign, "PlayerSlot", typeof(CanvasGroup));
            SceneContent.Child(menu.playerSlotCard, "Avatar", typeof(Image));
            SceneContent.Child(menu.playerSlotCard, "Background", typeof(Image));
            SceneContent.Child(menu.playerSlotCard, "Check");
            // Back is the playing players' back action (the menu also hears it); the menu has no button to click.
            menu._backButton = SceneContent.Child(assign, "Back", typeof(UIButton)).GetComponent<UIButton>();
            menu._backButton.submitAction = MenuManager.c_backAction;
        }

        /// <summary>The controls menu and the remapping popup, for the main menu's list.</summary>
        public static void AddControlsMenus(List<Menu> menus)
        {
            menus.Add(_ControlsMenu());
            menus.Add(_MappingPopup());
        }

        private static ControlsSettingsMenu _ControlsMenu()
        {
            var menu = Screens.Menu<ControlsSettingsMenu>(out GameObject prefab);
            menu.tabs = new List<UI.ControllerSettingsMenuTab>
            {
                _SetupTab(prefab), _SettingsTab(prefab),
                _MappingTab(prefab, "VikingsTab", InputManager.gameVikingMap),
                _MappingTab(prefab, "Vikings3RDPTab", InputManager.gameViking3RDPMap),
                _MappingTab(prefab, "BossTab", InputManager.gameBossMap),
            };
            menu.exitButtonListener = Screens.SystemPress(Screens.Back(menu), MenuManager.c_backAction);
            menu.applyButtonListener = Screens.SystemPress(Screens.Button(prefab, "Apply", menu.OnSubmit), "UIGlobalMenu");
            Screens.Button(prefab, "ResetTab", menu.RevertCurrentTab);
            UnityEventTools.AddIntPersistentListener(Screens.Button(prefab, "PreviousTab").onClick, menu.OnChangeTab, -1);
            UnityEventTools.AddIntPersistentListener(Screens.Button(prefab, "NextTab").onClick, menu.OnChangeTab, 1);
            return menu;
        }

        /// <summary>A tab: its name text, highlight and page, and the button that selects it.</summary>
        private static T _Tab<T>(GameObject menu, string name) where T : UIMenuTabPage
        {
            GameObject go = SceneContent.Child(menu, name, typeof(T));
            var tab = go.GetComponent<T>();
            tab.tabNameTextTPro = SceneContent.Child(go, "Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            tab.highlightRoot = SceneContent.Child(go, "Highlight");
            tab.displayPanel = SceneContent.Child(go, "Page");
            Screens.Button(go, name, tab.OnMouseSelect);
            return tab;
        }

        private static ControlsSettingsTabSetup _SetupTab(GameObject menu)
        {
            var tab = _Tab<ControlsSettingsTabSetup>(menu, "PadsTab");
            tab.assignGuide = SceneContent.Child(tab.displayPanel, "AssignGuide");
            Screens.Text(tab.assignGuide, "Message").text = "Press a button on the pad";
            // Six slots, as its keys move the selection (slot 0 to 5), each for the Rewired player of its index.
            var slots = new ControlsSettingsTabSetup.PlayerSlot[6];
            for (int i = 0; i < slots.Length; i++)
            {
                GameObject card = SceneContent.Child(tab.displayPanel, "Slot" + i, typeof(CanvasGroup));
                slots[i] = new ControlsSettingsTabSetup.PlayerSlot
                {
                    slotCard = card,
                    slotId = SceneContent.Child(card, "Id"),
                    portrait = SceneContent.Child(card, "Portrait", typeof(Image)).GetComponent<Image>(),
                    background = SceneContent.Child(card, "Background", typeof(Image)).GetComponent<Image>(),
                    highlight = SceneContent.Child(card, "Highlight", typeof(Image)).GetComponent<Image>(),
                };
                UnityEventTools.AddIntPersistentListener(Screens.Button(card, "Slot" + i).onClick, tab.SelectSlot, i);
            }
            tab.slots = slots;
            return tab;
        }

        private static ControlsSettingsTabSettings _SettingsTab(GameObject menu)
        {
            var tab = _Tab<ControlsSettingsTabSettings>(menu, "SettingsTab");
            GameObject page = tab.displayPanel;
            tab.mouseSensibilitySlider = SceneContent.Child(page, "MouseSensitivity", typeof(Slider)).GetComponent<Slider>();
            tab.mouseSliderValueTextTPro = SceneContent.Child(page, "MouseSensitivityValue", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            tab.joySensibilitySlider = SceneContent.Child(page, "PadSensitivity", typeof(Slider)).GetComponent<Slider>();
            tab.joySliderValueTextTPro = SceneContent.Child(page, "PadSensitivityValue", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            tab.joyVibrationSlider = SceneContent.Child(page, "Vibration", typeof(Slider)).GetComponent<Slider>();
            tab.joySliderVibrationValueText = SceneContent.Child(page, "VibrationValue", typeof(Text)).GetComponent<Text>();
            tab.useXInputFlag = SceneContent.Child(Screens.Button(page, "XInput", tab.OnToggleXInput).gameObject, "On");
            tab.invertYInThirdPersonFlag = SceneContent.Child(Screens.Button(page, "InvertY", tab.OnInvertY).gameObject, "On");
            tab.preferThirdPersonView = SceneContent.Child(Screens.Button(page, "PreferThirdPerson", tab.OnPreferThirdPerson).gameObject, "On");
            return tab;
        }

        /// <summary>
        /// A remapping tab for the map category: the row prefab (its glyph text and button), the name and spacer prefabs,
        /// the columns rows are made under, and the page reset button.
        /// </summary>
        private static ControlsSettingsMapping _MappingTab(GameObject menu, string name, string category)
        {
            var tab = _Tab<ControlsSettingsMapping>(menu, name);
            tab.mappingCategory = category;
            tab.entry = _Entry("MappingRow");
            tab.namePrefab = SceneContent.Prefab("MappingName", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            tab.spacer = SceneContent.Prefab("MappingSpacer", typeof(RectTransform)).GetComponent<RectTransform>();
            tab.nameParent = SceneContent.Child(tab.displayPanel, "Names").GetComponent<RectTransform>();
            tab.keyboardParent = SceneContent.Child(tab.displayPanel, "KeyboardAndMouse").GetComponent<RectTransform>();
            tab.joyParent = SceneContent.Child(tab.displayPanel, "Pad").GetComponent<RectTransform>();
            Screens.Button(tab.displayPanel, "ResetPage", tab.BtnResetPage);
            return tab;
        }

        /// <summary>A binding row: the glyph text it shows and its button.</summary>
        private static ControlsMappingEntry _Entry(string name)
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(TextMeshProUGUI), typeof(Image), typeof(Button), typeof(ControlsMappingEntry));
            var entry = prefab.GetComponent<ControlsMappingEntry>();
            entry.button = prefab.GetComponent<Button>();
            return entry;
        }

        /// <summary>The popup shown while a row listens: device pictures, countdown, action name, message, the new binding.</summary>
        private static MappingPupupMenu _MappingPopup()
        {
            var menu = Screens.Menu<MappingPupupMenu>(out GameObject prefab);
            // Over the controls menu, which stays active: its tabs set up their rows once per opening.
            menu.overlay = true;
            menu.keyboardImage = SceneContent.Child(prefab, "Keyboard", typeof(Image));
            menu.joystickImage = SceneContent.Child(prefab, "Pad", typeof(Image));
            menu.countdownFill = SceneContent.Child(prefab, "Countdown", typeof(Image)).GetComponent<Image>();
            menu.actionNameText = SceneContent.Child(prefab, "ActionName", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            menu.mapMessageText = SceneContent.Child(prefab, "Message", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            GameObject binding = SceneContent.Child(prefab, "NewBinding", typeof(TextMeshProUGUI), typeof(ControlsMappingEntry));
            menu.mapEntry = binding.GetComponent<ControlsMappingEntry>();
            return menu;
        }
    }
}
