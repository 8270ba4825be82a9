using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The local player's hands, for what a player does with buttons rather than the console: a typed line starting
    /// with '!' names an input action (RewiredConsts.Action) whose element, bound in the enabled maps of the local
    /// player's devices (the first Rewired player's that binds it, player 0 first, the system player last for the
    /// global UI), is pressed for one frame and released, or a line says none is, e.g. "!UIPlayerSubmit" (ready in a
    /// lobby slot) or
    /// "!UIGlobalBack" (back out of the top menu); a line starting with '@' names a button of the open screens (its
    /// GameObject's name, or for a row made at run time the text it shows) that the mouse clicks, e.g. "@Settings", or
    /// with "=value" a slider it drags to that value, e.g. "@MasterVolume=0.4"; a line starting with '"' is typed on the
    /// keyboard into the input field being edited and ends with Enter, e.g. "\"mychannel".
    /// A '!' line may also name the Rewired player first ("!System UIGlobalBack", "!Player6 JoinBoss") and hold the
    /// action at a value until another line changes it ("!VikingHorizontal=1" ... "!VikingHorizontal=0"; the element is
    /// held, so the game sees that device used); press a device's
    /// element by its name ("!Key J", "!Mouse Left Mouse Button", "!Pad Button South", "!Pad Left Stick X=1"; the pad
    /// plugged last); plug a pad in ("!Plug") or unplug the pad plugged last ("!Unplug"). "@Row ACTION [Joystick] [-]"
    /// clicks the row of the controls screen that shows the action's binding (keyboard and mouse unless Joystick; the
    /// negative half of a split axis with '-'). A line "?State" prints the state the player sees: the open menus, the pads
    /// and their players, the actions each Rewired player holds, the heroes and bosses (position, attacking), the
    /// controls screen's rows.
    /// </summary>
    public static class PlayerInput
    {
        public const char Prefix = '!';
        public const char ClickPrefix = '@';
        public const char TypePrefix = '"';
        public const string StateLine = "?State";

        private static readonly List<Joystick> _pads = new List<Joystick>();
        private static readonly Dictionary<(int player, string action), List<(Controller controller, int element)>> _held =
            new Dictionary<(int, string), List<(Controller, int)>>();

        /// <summary>Presses the action or clicks the button the line names; false if it is not a player input line.</summary>
        public static bool Handle(string line)
        {
            line = line.Trim();
            if (line == StateLine)
            {
                PrintState();
                return true;
            }
            if (line.Length > 0 && line[0] == TypePrefix)
            {
                TypeIntoField(line.Substring(1));
                return true;
            }
            if (line.Length < 2 || (line[0] != Prefix && line[0] != ClickPrefix)) return false;
            int eq = line.IndexOf('=');
            if (line.StartsWith(ClickPrefix + "Row ")) ClickRow(line.Substring(5).Trim());
            else if (line[0] == ClickPrefix && eq > 0) Drag(line.Substring(1, eq - 1).Trim(), line.Substring(eq + 1).Trim());
            else if (line[0] == ClickPrefix) Click(line.Substring(1).Trim());
            else _Hands(line.Substring(1).Trim());
            return true;
        }

        private static void _Hands(string line)
        {
            float? value = null;
            int eq = line.LastIndexOf('=');
            if (eq > 0 && float.TryParse(line.Substring(eq + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                value = v;
                line = line.Substring(0, eq).Trim();
            }
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            if (!ReInput.isReady)
            {
                System.Console.Error.WriteLine("Rewired is not ready.");
                return;
            }
            switch (words[0])
            {
                case "Plug":
                    _pads.Add(ReInput.controllers.ConnectJoystick(System.Guid.Empty));
                    Host.Frame();
                    return;
                case "Unplug":
                    _pads.RemoveAll(p => !ReInput.controllers.Joysticks.Contains(p));
                    if (_pads.Count == 0)
                    {
                        System.Console.Error.WriteLine("No pad is plugged in.");
                        return;
                    }
                    ReInput.controllers.DisconnectJoystick(_pads[_pads.Count - 1]);
                    _pads.RemoveAt(_pads.Count - 1);
                    Host.Frame();
                    return;
                case "Key":
                    PressElement(ReInput.controllers.Keyboard, rest, value);
                    return;
                case "Mouse":
                    PressElement(ReInput.controllers.Mouse, rest, value);
                    return;
                case "Pad":
                    _pads.RemoveAll(p => !ReInput.controllers.Joysticks.Contains(p));
                    PressElement(_pads.LastOrDefault(), rest, value);
                    return;
            }
            int? playerId = null;
            if (rest.Length > 0)
            {
                System.Reflection.FieldInfo player = typeof(RewiredConsts.Player).GetField(words[0]);
                if (player == null)
                {
                    System.Console.Error.WriteLine("No Rewired player named " + words[0] + ".");
                    return;
                }
                playerId = (int)player.GetValue(null);
                line = rest;
            }
            if (value == null) Press(line, playerId);
            else Hold(line, value.Value, playerId);
        }

        /// <summary>The element bound to the action pressed during one frame (read as pressed down in it), then released.</summary>
        public static void Press(string action, int? playerId = null)
        {
            if (!Hold(action, 1f, playerId)) return;
            Host.Frame();
            Hold(action, 0f, playerId);
        }

        /// <summary>
        /// Holds the action at the value from the next frame on (0 releases it) through the player's elements bound to it
        /// for that direction in its enabled maps on its controllers (an axis at the value, a button pressed); with no
        /// player given, player 0's, else for a global UI action the system player's; false, with a line saying so, if none is.
        /// </summary>
        public static bool Hold(string action, float value, int? playerId = null)
        {
            InputAction inputAction = ReInput.mapping.GetAction(action);
            if (inputAction == null)
            {
                System.Console.Error.WriteLine("No input action named " + action + ".");
                return false;
            }
            if (_held.TryGetValue((playerId ?? -1, action), out var held))
            {
                foreach (var (controller, element) in held) controller.SetElementValue(element, 0f);
                _held.Remove((playerId ?? -1, action));
            }
            if (value == 0f) return true;

            var players = playerId != null ? new List<Player> { ReInput.players.GetPlayer(playerId.Value) } : ReInput.players.Players.ToList();
            if (playerId == null && ReInput.mapping.ActionsInCategory("GlobalUI").Contains(inputAction)) players.Add(ReInput.players.SystemPlayer);
            var pressed = new List<(Controller, int)>();
            for (int i = 0; i < players.Count && pressed.Count == 0; i++) pressed = _PressBound(players[i], inputAction, value);
            if (pressed.Count == 0)
            {
                string player = playerId == null ? "any player" : playerId == ReInput.players.SystemPlayer.id ? "System" : "Player" + playerId;
                System.Console.Error.WriteLine("No element is bound to " + action + " in the enabled maps of " + player + ".");
                return false;
            }
            _held[(playerId ?? -1, action)] = pressed;
            return true;
        }

        /// <summary>Sets the elements of the first of the player's controllers bound to the action for that direction.</summary>
        private static List<(Controller, int)> _PressBound(Player player, InputAction inputAction, float value)
        {
            var pressed = new List<(Controller, int)>();
            var controllers = new List<Controller> { player.controllers.Keyboard, player.controllers.Mouse };
            controllers.AddRange(player.controllers.Joysticks);
            foreach (Controller controller in controllers.Where(c => c != null))
            {
                foreach (ActionElementMap binding in player.controllers.maps.ElementMapsWithAction(controller, inputAction.id, true))
                {
                    bool full = binding.elementType == ControllerElementType.Axis && binding.axisRange == AxisRange.Full;
                    bool negative = binding.axisContribution == Pole.Negative;
                    if (!full && negative != value < 0f) continue;
                    float elementValue = full ? value : binding.elementType == ControllerElementType.Axis
                        ? (binding.axisRange == AxisRange.Negative ? -Mathf.Abs(value) : Mathf.Abs(value)) : 1f;
                    controller.SetElementValue(binding.elementIdentifierId, elementValue);
                    pressed.Add((controller, binding.elementIdentifierId));
                }
                if (pressed.Count > 0) break;
            }
            return pressed;
        }

        /// <summary>Presses the controller's element of that name for one frame, or holds it at the value (0 releases).</summary>
        public static void PressElement(Controller controller, string elementName, float? value)
        {
            int element = controller != null ? controller.GetElementId(elementName) : -1;
            if (element < 0)
            {
                System.Console.Error.WriteLine(controller == null ? "No such device." : "No element named " + elementName + ".");
                return;
            }
            controller.SetElementValue(element, value ?? 1f);
            if (value != null) return;
            Host.Frame();
            controller.SetElementValue(element, 0f);
        }

        /// <summary>Types the text on the keyboard into the input field being edited (the selected one) and presses Enter.</summary>
        public static bool TypeIntoField(string text)
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            InputField field = selected != null ? selected.GetComponent<InputField>() : null;
            if (field == null || !field.isActiveAndEnabled)
            {
                System.Console.Error.WriteLine("No input field is being edited.");
                return false;
            }
            UIInput.TypeLine(field, text);
            Host.Frame();
            return true;
        }

        /// <summary>
        /// A left click through the event system on the active, interactable button of that name on a screen not covered
        /// by another (the last opened of several); false, with a line saying so, if none can be clicked.
        /// </summary>
        public static bool Click(string buttonName)
        {
            Button button = _Find<Button>(buttonName).LastOrDefault(b => b.IsInteractable() && _Uncovered(b));
            if (button == null)
            {
                System.Console.Error.WriteLine("No button named " + buttonName + " can be clicked.");
                return false;
            }
            return _Click(button);
        }

        private static bool _Click(Button button)
        {
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(button.gameObject, click, ExecuteEvents.pointerClickHandler);
            Host.Frame();
            return true;
        }

        /// <summary>
        /// Drags the active, interactable slider of that name to the value; false, with a line saying so, if there is
        /// none or the value is not a number.
        /// </summary>
        public static bool Drag(string sliderName, string value)
        {
            Slider slider = _Find<Slider>(sliderName).LastOrDefault(s => s.IsInteractable());
            if (slider == null || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            {
                System.Console.Error.WriteLine("No slider named " + sliderName + " can be dragged to " + value + ".");
                return false;
            }
            slider.value = number;
            Host.Frame();
            return true;
        }

        /// <summary>A left click on the button of the controls screen's row for the action ("VikingAttack [Joystick] [-]").</summary>
        public static bool ClickRow(string row)
        {
            string[] words = row.Split(' ');
            ControllerType type = words.Contains("Joystick") ? ControllerType.Joystick : ControllerType.Keyboard;
            AxisRange range = words.Contains("-") ? AxisRange.Negative : AxisRange.Positive;
            ControlsMappingEntry entry = Object.FindObjectsOfType<ControlsMappingEntry>().LastOrDefault(e => e.actionName == words[0]
                && e.controllerType == type && (e.axisRange == range || e.axisRange == AxisRange.Full) && e.button != null && e.button.IsInteractable()
                && _Uncovered(e.button));
            if (entry == null)
            {
                System.Console.Error.WriteLine("No row of " + row + " can be clicked.");
                return false;
            }
            return _Click(entry.button);
        }

        /// <summary>Whether the pointer reaches it: it is on no screen, or on a screen (or a part of one) no other covers.</summary>
        private static bool _Uncovered(Component c)
        {
            bool onScreen = false;
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                UI.Menu screen = t.GetComponent<UI.Menu>();
                if (screen != null && screen.IsActive) return true;
                onScreen |= screen != null;
            }
            return !onScreen;
        }

        /// <summary>Prints what the player sees: the open menus, the pads, the actions held, the characters, the controls rows.</summary>
        public static void PrintState()
        {
            var menus = ScreenReader.OnView().Where(m => m.IsActive).Select(m => m.name.Replace("(Clone)", "")
                + (m is ControllerNotificationBox box ? (box.connect.activeSelf ? " (connected)" : " (disconnected)") : ""));
            System.Console.Out.WriteLine("Open menus: " + string.Join(", ", menus));
            if (ReInput.isReady)
            {
                foreach (Joystick pad in ReInput.controllers.Joysticks)
                {
                    var owners = ReInput.players.Players.Where(p => p.controllers.ContainsController(pad)).Select(p => "player " + p.id + (p.isPlaying ? " (playing)" : ""));
                    System.Console.Out.WriteLine("Pad " + pad.id + ": " + string.Join(", ", owners));
                }
            }
            if (ReInput.isReady)
            {
                string[] actions = typeof(RewiredConsts.Action).GetFields().Select(f => f.Name).ToArray();
                foreach (Player player in ReInput.players.GetPlayers(true))
                {
                    var held = actions.Where(a => player.GetAxis(a) != 0f).Select(a => a + "=" + player.GetAxis(a).ToString("0.##", CultureInfo.InvariantCulture)).ToList();
                    if (held.Count > 0) System.Console.Out.WriteLine((player == ReInput.players.SystemPlayer ? "System" : "Player" + player.id) + " holds " + string.Join(", ", held));
                }
            }
            foreach (HeroController hero in Object.FindObjectsOfType<HeroController>())
                System.Console.Out.WriteLine("Hero " + hero.name.Replace("(Clone)", "") + " at " + _Position(hero.transform) + (hero.PrimaryAttack ? ", attacking" : ""));
            foreach (HeroPlayer hero in PlayerEntity.allHeroPlayers.OfType<HeroPlayer>().Where(h => !h.isController && h.avatarState.avatar != null))
                System.Console.Out.WriteLine("Hero " + hero.character.RoomPlayer.Description.name + " (remote) at " + _Position(hero.transform) + (hero.avatarState.avatar.Weapon != null && hero.avatarState.avatar.Weapon.IsActionPlaying(0) ? ", attacking" : ""));
            foreach (BossController boss in Object.FindObjectsOfType<BossController>())
                System.Console.Out.WriteLine("Boss " + boss.name.Replace("(Clone)", "") + " at " + _Position(boss.transform) + (boss.PrimaryAttack ? ", attacking" : ""));
            foreach (ControlsMappingEntry row in Object.FindObjectsOfType<ControlsMappingEntry>().Where(e => e.button != null && e.gameObject.activeInHierarchy))
                System.Console.Out.WriteLine("Row " + row.actionName + " " + row.controllerType + " " + row.axisRange + ": " + row.GetDisplayedText());
        }

        /// <summary>Where a character stands and its yaw, the way its body faces (0 along +z, 90 along +x).</summary>
        private static string _Position(Transform t)
            => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00}) facing {3:0}°", t.position.x, t.position.y, t.position.z,
                Mathf.Repeat(Mathf.Round(t.eulerAngles.y), 360f));

        /// <summary>The active components of that type on objects of that name, or showing that text (rows made at run time).</summary>
        private static IEnumerable<T> _Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().Where(c => c.name == name || c.GetComponentsInChildren<Text>().Any(t => t.text == name)
                || c.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name));
        }
    }
}
