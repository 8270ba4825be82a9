using System.Collections.Generic;
using System.Reflection;
using Rewired;
using Rewired.Data;
using Rewired.Dev;
using Newtonsoft.Json.Linq;

namespace TalviNix.Start
{
    /// <summary>
    /// The Rewired input data the managers scene's Rewired Input Manager holds, as the game's RewiredConsts name it:
    /// the map categories; the actions (those named for a horizontal or vertical direction are axes), each in the
    /// action category named after the map category its actions are mapped in; the players, each with a map of every
    /// category for each controller type, the system player and player 6 ("kbd and mouse") with keyboard and mouse.
    /// The default bindings are read from data/input.json (its "Rewired.Data.UserData" entry): for each controller type,
    /// each map category's actions and the element each is bound to (as the stand-in's controllers name their
    /// elements), a "+" or "-" after an action naming the pole a key feeds.
    /// </summary>
    public static class RewiredData
    {
        private static readonly Dictionary<string, string> _actionCategoryMaps = new Dictionary<string, string>
        {
            { "Default", "Default" }, { "Player Assignment", "Assignment" }, { "User Interface", "GlobalUI" },
            { "input_category_boss", "GameBoss" }, { "input_category_viking", "GameVikings" },
            { "input_category_viking_3rdp", "GameVikings3RDP" },
        };

        public static UserData Create()
        {
            var data = new UserData();
            var mapCategories = new Dictionary<string, int>();
            foreach (FieldInfo field in typeof(RewiredConsts.Category).GetFields())
            {
                mapCategories[field.Name] = (int)field.GetValue(null);
                data.AddMapCategory(mapCategories[field.Name], field.Name);
            }
            foreach (string map in _actionCategoryMaps.Values) data.AddActionCategory(mapCategories[map], map);
            foreach (FieldInfo field in typeof(RewiredConsts.Action).GetFields())
            {
                var info = field.GetCustomAttribute<ActionIdFieldInfo>();
                bool axis = field.Name.Contains("Horizontal") || field.Name.Contains("Vertical") || field.Name.Contains("Veritcal");
                data.AddAction((int)field.GetValue(null), field.Name, axis ? InputActionType.Axis : InputActionType.Button,
                    mapCategories[_actionCategoryMaps[info.categoryName]], info.friendlyName);
            }
            foreach (FieldInfo field in typeof(RewiredConsts.Player).GetFields())
            {
                int id = (int)field.GetValue(null);
                bool keyboard = id == RewiredConsts.Player.System || id == RewiredConsts.Player.Player6;
                data.AddPlayer(id, id != RewiredConsts.Player.System, keyboard, keyboard);
                foreach (int category in mapCategories.Values)
                {
                    data.AddPlayerMap(id, ControllerType.Keyboard, category);
                    data.AddPlayerMap(id, ControllerType.Mouse, category);
                    data.AddPlayerMap(id, ControllerType.Joystick, category);
                }
            }
            JObject bindings = GameData.Data("RewiredInput");
            foreach (var (controller, type) in new[] { ("keyboard", ControllerType.Keyboard), ("mouse", ControllerType.Mouse), ("joystick", ControllerType.Joystick) })
            {
                foreach (JProperty map in ((JObject)bindings[controller]).Properties())
                {
                    foreach (JProperty binding in ((JObject)map.Value).Properties())
                    {
                        string action = binding.Name.TrimEnd('+', '-');
                        Pole? pole = binding.Name.EndsWith("-") ? Pole.Negative : binding.Name.EndsWith("+") ? Pole.Positive : null;
                        foreach (string element in binding.Value is JArray elements ? elements.Values<string>() : new[] { (string)binding.Value })
                            data.AddBinding(type, mapCategories[map.Name], (int)typeof(RewiredConsts.Action).GetField(action).GetValue(null), element, pole);
                    }
                }
            }
            return data;
        }
    }
}
