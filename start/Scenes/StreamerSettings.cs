using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The streamer settings screen (in the main menu manager's list): the streamer mode button and its tick, a button
    /// for each streamer setting of GameSettings that opens its input field in its place (the key's field masks it),
    /// and the close button.
    /// </summary>
    public static class StreamerSettings
    {
        public static StreamerSettingsMenu Menu()
        {
            var menu = Screens.Menu<StreamerSettingsMenu>(out GameObject prefab);
            Screens.Button(prefab, "StreamerMode", menu.BtnStreamerEnabled);
            menu.enabledTick = SceneContent.Child(prefab, "StreamerModeTick");
            menu.editItems = new[]
            {
                _EditItem(prefab, "Channel", "twitchChannel"),
                _EditItem(prefab, "User", "twitchUser"),
                _EditItem(prefab, "Key", "twitchKey", InputField.ContentType.Password),
                _EditItem(prefab, "Prefix", "twitchCommandPrefix"),
            };
            menu.closeButton = Screens.Back(menu, "Close").gameObject.AddComponent<UIButton>();
            return menu;
        }

        private static StreamerSettingsMenu.InPlaceEditItem _EditItem(GameObject menu, string name, string setting,
            InputField.ContentType contentType = InputField.ContentType.Standard)
        {
            GameObject button = SceneContent.Child(menu, name, typeof(Button));
            SceneContent.Child(button, "Text", typeof(Text));
            var input = SceneContent.Child(menu, name + "Field", typeof(UIInputField)).GetComponent<UIInputField>();
            input.contentType = contentType;
            return new StreamerSettingsMenu.InPlaceEditItem { button = button.GetComponent<Button>(), input = input, settingName = setting };
        }
    }
}
