// Stand-in for Rewired.Data.UserData, the input data (actions, categories, players, default maps) the Rewired editor keeps in the scene; its Add* methods are the host's way to fill it, not Rewired API.
using System.Collections.Generic;

namespace Rewired.Data
{
    public class UserData
    {
        internal class PlayerDefinition
        {
            public int id;
            public bool startPlaying;
            public bool assignKeyboardOnStart;
            public bool assignMouseOnStart;
            public List<MapAssignment> maps = new List<MapAssignment>();
        }

        internal class MapAssignment
        {
            public ControllerType controllerType;
            public int categoryId;
            public int layoutId;
            public bool enabled;
        }

        internal class Binding
        {
            public ControllerType controllerType;
            public int categoryId;
            public int layoutId;
            public int actionId;
            public int elementIdentifierId;
            public ControllerElementType elementType;
            public AxisRange axisRange;
            public Pole axisContribution;
        }

        internal readonly List<InputAction> actions = new List<InputAction>();
        internal readonly List<InputCategory> actionCategories = new List<InputCategory>();
        internal readonly List<InputMapCategory> mapCategories = new List<InputMapCategory>();
        internal readonly List<InputLayout> layouts = new List<InputLayout>();
        internal readonly List<PlayerDefinition> players = new List<PlayerDefinition>();
        internal readonly List<Binding> bindings = new List<Binding>();

        public void AddActionCategory(int id, string name)
        {
            actionCategories.Add(new InputCategory { id = id, name = name });
        }

        public void AddAction(int id, string name, InputActionType type, int categoryId,
            string descriptiveName = null, string positiveDescriptiveName = null, string negativeDescriptiveName = null)
        {
            var a = new InputAction
            {
                id = id, name = name, type = type, categoryId = categoryId,
                descriptiveName = descriptiveName ?? name,
                positiveDescriptiveName = positiveDescriptiveName ?? (descriptiveName ?? name) + " +",
                negativeDescriptiveName = negativeDescriptiveName ?? (descriptiveName ?? name) + " -"
            };
            actions.Add(a);
        }

        public void AddMapCategory(int id, string name)
        {
            mapCategories.Add(new InputMapCategory { id = id, name = name });
        }

        /// <summary>Adds a player; the id of the system player (9999999) configures the system player.</summary>
        public void AddPlayer(int id, bool startPlaying = true, bool assignKeyboardOnStart = false, bool assignMouseOnStart = false)
        {
            players.Add(new PlayerDefinition
            {
                id = id, startPlaying = startPlaying, assignKeyboardOnStart = assignKeyboardOnStart, assignMouseOnStart = assignMouseOnStart
            });
        }

        /// <summary>Gives a player a map of this category and layout for each controller of the type it gets.</summary>
        public void AddPlayerMap(int playerId, ControllerType controllerType, int categoryId, int layoutId = 0, bool enabled = true)
        {
            var p = players.Find(d => d.id == playerId);
            if (p == null) return;
            p.maps.Add(new MapAssignment { controllerType = controllerType, categoryId = categoryId, layoutId = layoutId, enabled = enabled });
        }

        /// <summary>Adds a default binding of an element to an action in the maps of this controller type, category and layout.</summary>
        public void AddBinding(ControllerType controllerType, int categoryId, int layoutId, int actionId, int elementIdentifierId,
            ControllerElementType elementType = ControllerElementType.Button, AxisRange axisRange = AxisRange.Positive,
            Pole axisContribution = Pole.Positive)
        {
            bindings.Add(new Binding
            {
                controllerType = controllerType, categoryId = categoryId, layoutId = layoutId, actionId = actionId,
                elementIdentifierId = elementIdentifierId, elementType = elementType, axisRange = axisRange,
                axisContribution = axisContribution
            });
        }

        /// <summary>
        /// Adds a default binding of the element of that name (as the stand-in's controllers name their elements) to an
        /// action: a button or an axis half feeds the given pole (the positive one if none); an axis element feeds an axis action over its full range
        /// unless a pole is given.
        /// </summary>
        public void AddBinding(ControllerType controllerType, int categoryId, int actionId, string elementName, Pole? pole = null)
        {
            int elementId;
            ControllerElementType elementType;
            if (!Controller.FindLayoutElement(controllerType, elementName, out elementId, out elementType))
                throw new System.ArgumentException("No " + controllerType + " element named " + elementName);
            var action = actions.Find(a => a.id == actionId);
            AxisRange range = AxisRange.Positive;
            if (elementType == ControllerElementType.Axis)
            {
                if (pole == null) range = action != null && action.type == InputActionType.Axis ? AxisRange.Full : AxisRange.Positive;
                else range = pole == Pole.Negative ? AxisRange.Negative : AxisRange.Positive;
            }
            AddBinding(controllerType, categoryId, 0, actionId, elementId, elementType, range, pole ?? Pole.Positive);
        }

        internal InputLayout GetLayout(ControllerType type, int id)
        {
            var l = layouts.Find(x => x.controllerType == type && x.id == id);
            if (l == null && id == 0)
            {
                l = new InputLayout { controllerType = type, id = 0, name = "Default" };
                layouts.Add(l);
            }
            return l;
        }

        internal InputLayout GetLayout(ControllerType type, string name)
        {
            if (name == "Default") GetLayout(type, 0);
            return layouts.Find(x => x.controllerType == type && x.name == name);
        }
    }
}
