// Stand-in for Rewired's ControllerMap: the bindings of one category and layout for one controller of one player.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Rewired
{
    public class ControllerMap
    {
        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        internal int categoryId;
        internal int layoutId;
        internal ControllerType controllerType;
        internal int controllerId;
        public Controller controller { get; internal set; }
        internal bool enabled;
        internal Player player;

        internal ControllerMap(ControllerType controllerType, int categoryId, int layoutId)
        {
            this.controllerType = controllerType;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            enabled = true;
        }

        internal ActionElementMap CreateElementMap(int actionId, int elementIdentifierId, ControllerElementType elementType, AxisRange axisRange, Pole axisContribution)
        {
            var aem = new ActionElementMap
            {
                actionId = actionId, elementIdentifierId = elementIdentifierId, elementType = elementType,
                axisRange = axisRange, axisContribution = axisContribution, controllerMap = this
            };
            elementMaps.Add(aem);
            return aem;
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
        {
            return ElementMapsWithAction(actionId, false);
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps)
        {
            // The stub ignores skipDisabledMaps and returns every element map bound to the action,
            // while Rewired leaves out disabled element maps when it is true.
            return elementMaps.FindAll(m => m.actionId == actionId);
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName)
        {
            return ElementMapsWithAction(actionName, false);
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool skipDisabledMaps)
        {
            var a = ReInput.mapping.GetAction(actionName);
            if (a == null) return new List<ActionElementMap>();
            return ElementMapsWithAction(a.id, skipDisabledMaps);
        }

        internal ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps)
        {
            // skipDisabledMaps is ignored here too, so the first match is returned even if it is
            // disabled, unlike Rewired.
            return elementMaps.Find(m => m.actionId == actionId);
        }

        public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps)
        {
            var a = ReInput.mapping.GetAction(actionName);
            return a == null ? null : GetFirstElementMapWithAction(a.id, skipDisabledMaps);
        }

        public ActionElementMap GetElementMap(int elementMapId)
        {
            return elementMaps.Find(m => m.id == elementMapId);
        }

        public bool ContainsElementMap(ActionElementMap elementMap)
        {
            return elementMap != null && elementMaps.Contains(elementMap);
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return elementMaps.RemoveAll(m => m.id == elementMapId) > 0;
        }

        public string ToJsonString()
        {
            return JsonSerializer.Serialize(MapJson.From(this), MapJson.Options);
        }

        internal static ControllerMap FromJson(string json)
        {
            return JsonSerializer.Deserialize<MapJson>(json, MapJson.Options).ToMap();
        }

        public ControllerTemplateMap ToControllerTemplateMap<T>() where T : IControllerTemplate
        {
            // The type argument T is never used: the result always carries the gamepad template's
            // type, whereas Rewired builds the map for the template type asked for.
            var t = new ControllerTemplateMap { categoryId = categoryId, layoutId = layoutId, templateTypeGuid = GamepadTemplate.TypeGuid };
            foreach (var aem in elementMaps)
            {
                // The stand-in's gamepad template uses the joystick's own element ids.
                t.elementMaps.Add(aem.CopyTo(null));
            }
            return t;
        }

        /// <summary>The serialized form of a map (the stand-in's own JSON shape).</summary>
        internal class MapJson
        {
            internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

            public ControllerType controllerType;
            public int categoryId;
            public int layoutId;
            public bool enabled;
            public List<ElementJson> elementMaps = new List<ElementJson>();

            public class ElementJson
            {
                public int actionId;
                public int elementIdentifierId;
                public ControllerElementType elementType;
                public AxisRange axisRange;
                public Pole axisContribution;
            }

            internal static MapJson From(ControllerMap map)
            {
                var j = new MapJson { controllerType = map.controllerType, categoryId = map.categoryId, layoutId = map.layoutId, enabled = map.enabled };
                foreach (var aem in map.elementMaps) j.elementMaps.Add(From(aem));
                return j;
            }

            internal static ElementJson From(ActionElementMap aem)
            {
                return new ElementJson
                {
                    actionId = aem.actionId, elementIdentifierId = aem.elementIdentifierId, elementType = aem.elementType,
                    axisRange = aem.axisRange, axisContribution = aem.axisContribution
                };
            }

            internal ControllerMap ToMap()
            {
                var m = new ControllerMap(controllerType, categoryId, layoutId) { enabled = enabled };
                foreach (var e in elementMaps)
                {
                    m.CreateElementMap(e.actionId, e.elementIdentifierId, e.elementType, e.axisRange, e.axisContribution);
                }
                return m;
            }
        }
    }
}
