// Stand-in for Rewired's controller templates (IControllerTemplate, IGamepadTemplate, ControllerTemplateMap): here every joystick has one gamepad template whose element ids are the joystick's own.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Rewired
{
    public interface IControllerTemplateElement
    {
        int id { get; }
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element { get; internal set; }
    }

    public interface IControllerTemplate
    {
        Guid typeGuid { get; }
        int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results);
    }

    public interface IGamepadTemplate : IControllerTemplate
    {
    }

    internal class GamepadTemplate : IGamepadTemplate
    {
        internal static readonly Guid TypeGuid = new Guid("6f1c3a52-0d4e-4b7a-9a2f-3c1e5d7b8a90");

        class Element : IControllerTemplateElement
        {
            public int id { get; set; }
        }

        readonly Controller _controller;

        public Guid typeGuid { get { return TypeGuid; } }

        internal GamepadTemplate(Controller controller)
        {
            _controller = controller;
        }

        public int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results)
        {
            // Rewired returns targets only for elements the template defines on a controller it
            // recognizes. Here any element the controller has counts, so each call adds at most
            // one target.
            if (actionElementMap == null || !_controller.HasElement(actionElementMap.elementIdentifierId)) return 0;
            results.Add(new ControllerTemplateElementTarget { element = new Element { id = actionElementMap.elementIdentifierId } });
            return 1;
        }
    }

    public class ControllerTemplateMap
    {
        internal Guid templateTypeGuid;
        internal int categoryId;
        internal int layoutId;
        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public string ToJsonString()
        {
            var j = new TemplateJson { templateTypeGuid = templateTypeGuid.ToString(), categoryId = categoryId, layoutId = layoutId };
            foreach (var aem in elementMaps) j.elementMaps.Add(ControllerMap.MapJson.From(aem));
            return JsonSerializer.Serialize(j, ControllerMap.MapJson.Options);
        }

        public static ControllerTemplateMap FromJson(string json)
        {
            var j = JsonSerializer.Deserialize<TemplateJson>(json, ControllerMap.MapJson.Options);
            var t = new ControllerTemplateMap { templateTypeGuid = new Guid(j.templateTypeGuid), categoryId = j.categoryId, layoutId = j.layoutId };
            foreach (var e in j.elementMaps)
            {
                var aem = new ActionElementMap
                {
                    actionId = e.actionId, elementIdentifierId = e.elementIdentifierId, elementType = e.elementType,
                    axisRange = e.axisRange, axisContribution = e.axisContribution
                };
                t.elementMaps.Add(aem);
            }
            return t;
        }

        /// <summary>A joystick map of this category and layout holding the template's bindings, for the given controller.</summary>
        public ControllerMap ToControllerMap(Controller controller)
        {
            var m = new ControllerMap(ControllerType.Joystick, categoryId, layoutId);
            foreach (var aem in elementMaps) m.elementMaps.Add(aem.CopyTo(m));
            if (controller != null)
            {
                m.controller = controller;
                m.controllerId = controller.id;
                m.controllerType = controller.type;
            }
            return m;
        }

        class TemplateJson
        {
            public string templateTypeGuid;
            public int categoryId;
            public int layoutId;
            public List<ControllerMap.MapJson.ElementJson> elementMaps = new List<ControllerMap.MapJson.ElementJson>();
        }
    }
}
