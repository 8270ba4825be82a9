// Stand-in for Rewired's Controller, ControllerWithAxes, Joystick, Keyboard and Mouse: devices whose element values only the host sets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        internal class Element
        {
            public int id;
            public string name;
            public ControllerElementType type;
            public float set;
            public float value;
            public float previous;
            public float pressStartTime;
        }

        internal readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        internal int lastActiveStamp;
        readonly List<IControllerTemplate> _templates = new List<IControllerTemplate>();

        public int id { get; internal set; }
        public ControllerType type { get; internal set; }
        public Guid hardwareTypeGuid { get; internal set; }

        public int templateCount { get { return _templates.Count; } }
        public IList<IControllerTemplate> Templates { get { return _templates.AsReadOnly(); } }

        internal Controller(ControllerType type, int id)
        {
            this.type = type;
            this.id = id;
        }

        internal void AddTemplate(IControllerTemplate template)
        {
            _templates.Add(template);
        }

        internal void DefineElement(int elementId, string elementName, ControllerElementType elementType)
        {
            elements[elementId] = new Element { id = elementId, name = elementName, type = elementType };
        }

        /// <summary>
        /// Host and test hook, not Rewired API: the id of the element of that name (case, spaces and dashes
        /// ignored, e.g. "leftstickx" or "Left Stick X"), or -1.
        /// </summary>
        public int GetElementId(string elementName)
        {
            string key = Plain(elementName);
            foreach (var e in elements.Values)
            {
                if (Plain(e.name) == key) return e.id;
            }
            return -1;
        }

        /// <summary>The id and type of the element of that name in the stand-in's layout for this controller type.</summary>
        internal static bool FindLayoutElement(ControllerType type, string elementName, out int elementId, out ControllerElementType elementType)
        {
            Controller layout = type == ControllerType.Keyboard ? new Keyboard() : type == ControllerType.Mouse ? new Mouse() : new Joystick(-1, Guid.Empty);
            elementId = layout.GetElementId(elementName);
            elementType = elementId >= 0 ? layout.elements[elementId].type : ControllerElementType.Button;
            return elementId >= 0;
        }

        static string Plain(string name)
        {
            return name.Replace(" ", "").Replace("-", "").ToLowerInvariant();
        }

        internal bool HasElement(int elementId)
        {
            return elements.ContainsKey(elementId);
        }

        internal static string DefaultElementName(ControllerType type, int elementId)
        {
            return (type == ControllerType.Keyboard ? "Key " : "Element ") + elementId;
        }

        internal float GetElementValueNow(int elementId)
        {
            Element e;
            return elements.TryGetValue(elementId, out e) ? e.value : 0f;
        }

        /// <summary>
        /// Host and test hook, not Rewired API: sets the value an element reports from the next
        /// frame on (1 or 0 for a button, -1..1 for an axis). No device sets any value by itself.
        /// </summary>
        public void SetElementValue(int elementIdentifierId, float value)
        {
            Element e;
            if (!elements.TryGetValue(elementIdentifierId, out e))
            {
                e = new Element { id = elementIdentifierId, name = DefaultElementName(type, elementIdentifierId), type = ControllerElementType.Button };
                elements[elementIdentifierId] = e;
            }
            e.set = value;
        }

        /// <summary>Moves the element values one frame on; true when an element changed to a non-zero value.</summary>
        internal bool Roll(float now)
        {
            bool active = false;
            foreach (var e in elements.Values)
            {
                e.previous = e.value;
                e.value = e.set;
                if (e.value != 0f && e.previous == 0f) e.pressStartTime = now;
                if (e.value != e.previous && e.value != 0f) active = true;
            }
            return active;
        }

        static bool Pressed(float v)
        {
            return v > 0.5f || v < -0.5f;
        }

        public bool GetAnyButtonDown()
        {
            ReInput.EnsureFrame();
            foreach (var e in elements.Values)
            {
                if (e.type == ControllerElementType.Button && Pressed(e.value) && !Pressed(e.previous)) return true;
            }
            return false;
        }

        public bool GetButtonById(int elementIdentifierId)
        {
            ReInput.EnsureFrame();
            Element e;
            return elements.TryGetValue(elementIdentifierId, out e) && Pressed(e.value);
        }

        public bool GetButtonDownById(int elementIdentifierId)
        {
            ReInput.EnsureFrame();
            Element e;
            return elements.TryGetValue(elementIdentifierId, out e) && Pressed(e.value) && !Pressed(e.previous);
        }

        public float GetButtonTimePressedById(int elementIdentifierId)
        {
            ReInput.EnsureFrame();
            Element e;
            if (!elements.TryGetValue(elementIdentifierId, out e) || !Pressed(e.value)) return 0f;
            return ReInput.Now - e.pressStartTime;
        }
    }

    public abstract class ControllerWithAxes : Controller
    {
        internal ControllerWithAxes(ControllerType type, int id) : base(type, id)
        {
        }
    }

    public class Joystick : ControllerWithAxes
    {
        static readonly string[] _axes = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger" };
        static readonly string[] _buttons =
        {
            "Button South", "Button East", "Button West", "Button North", "Left Bumper", "Right Bumper",
            "Select", "Start", "Left Stick Press", "Right Stick Press", "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right"
        };

        public bool supportsVibration { get { return true; } }

        internal Joystick(int id, Guid hardwareTypeGuid) : base(ControllerType.Joystick, id)
        {
            this.hardwareTypeGuid = hardwareTypeGuid;
            // Element ids: the axes first, then the buttons (the stand-in's plain gamepad layout).
            for (int i = 0; i < _axes.Length; i++) DefineElement(i, _axes[i], ControllerElementType.Axis);
            for (int i = 0; i < _buttons.Length; i++) DefineElement(_axes.Length + i, _buttons[i], ControllerElementType.Button);
            AddTemplate(new GamepadTemplate(this));
        }

        /// <summary>The stand-in joystick has no motors: vibration requests are accepted and do nothing.</summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
        }

        public void StopVibration()
        {
        }
    }

    public class Keyboard : Controller
    {
        static readonly string[] _keys =
        {
            "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W",
            "X", "Y", "Z", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "Space", "Return", "Escape", "Tab", "Backspace",
            "Up Arrow", "Down Arrow", "Left Arrow", "Right Arrow", "Left Shift", "Right Shift", "Left Control", "Right Control",
            "Left Alt", "Right Alt", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12"
        };

        internal Keyboard() : base(ControllerType.Keyboard, 0)
        {
            // Element ids: the keys in this order, from 1 (the stand-in's plain keyboard layout).
            for (int i = 0; i < _keys.Length; i++) DefineElement(i + 1, _keys[i], ControllerElementType.Button);
        }
    }

    public class Mouse : ControllerWithAxes
    {
        /// <summary>Element ids of the mouse: the two position axes, the wheel, then the buttons.</summary>
        internal const int AxisX = 0, AxisY = 1;

        /// <summary>Settable by the host (not Rewired API); the pointer position in screen pixels.</summary>
        public Vector2 screenPosition { get; }

        internal Mouse() : base(ControllerType.Mouse, 0)
        {
            DefineElement(AxisX, "Mouse Horizontal", ControllerElementType.Axis);
            DefineElement(AxisY, "Mouse Vertical", ControllerElementType.Axis);
            DefineElement(2, "Mouse Wheel", ControllerElementType.Axis);
            DefineElement(3, "Left Mouse Button", ControllerElementType.Button);
            DefineElement(4, "Right Mouse Button", ControllerElementType.Button);
            DefineElement(5, "Middle Mouse Button", ControllerElementType.Button);
        }
    }
}
