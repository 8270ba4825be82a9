using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using Rewired.Data;
using Rewired.Dev;

namespace TalviNix.Start
{
    /// <summary>
    /// The Rewired input data the managers scene's Rewired Input Manager holds, as the game's RewiredConsts name it:
    /// the actions (those named for a horizontal or vertical direction are axes), their categories, the map
    /// categories and the players. No device is bound: nothing gives input unless the host sets it.
    /// </summary>
    public static class RewiredData
    {
        private const BindingFlags c_consts = BindingFlags.Public | BindingFlags.Static;

        public static UserData Create()
        {
            var data = new UserData();
            var categories = new List<string>();
            foreach (FieldInfo field in typeof(RewiredConsts.Action).GetFields(c_consts))
            {
                string category = field.GetCustomAttribute<ActionIdFieldInfo>()?.categoryName ?? "Default";
                if (!categories.Contains(category))
                {
                    categories.Add(category);
                    data.AddActionCategory(categories.Count - 1, category);
                }
                bool axis = field.Name.Contains("Horizontal") || field.Name.Contains("Vertical") || field.Name.Contains("Veritcal");
                data.AddAction((int)field.GetValue(null), field.Name, axis ? InputActionType.Axis : InputActionType.Button,
                    categories.IndexOf(category), field.GetCustomAttribute<ActionIdFieldInfo>()?.friendlyName);
            }
            foreach (FieldInfo field in typeof(RewiredConsts.Category).GetFields(c_consts))
                data.AddMapCategory((int)field.GetValue(null), field.Name);
            foreach (FieldInfo field in typeof(RewiredConsts.Player).GetFields(c_consts))
                data.AddPlayer((int)field.GetValue(null), field.Name, descriptiveName: field.GetCustomAttribute<PlayerIdFieldInfo>()?.friendlyName);
            return data;
        }
    }
}
