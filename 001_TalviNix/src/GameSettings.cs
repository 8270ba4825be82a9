/*
 * Construction hooks the screen handler and then runs Reset, so a new object holds the defaults
 * and has already applied them to the screen; loading a save is Deserialize on top of that, which
 * overlays only the keys present. Serialize and Deserialize mirror each other key by key and write
 * plain values, except resolution, which is nested as its own object. Reads go through the typed
 * _Read overloads, and each one assigns Value, so a load fires the same change listeners as an
 * edit in a menu.
 */
using TalviNix.Serialization;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The player's settings. Each one is a public SettingsValue field, so menus can find one by
    /// name (StreamerSettingsMenu does) and listeners hear every change. They are stored as BSON,
    /// keyed by field name; a key missing from a save leaves that setting as it is. Resolution and
    /// full screen are applied to the screen whenever they change.
    /// </summary>
    public class GameSettings : IBSONSerializable
    {
        // Audio, 0..1
        public SettingsValue<float> soundVolume = new SettingsValue<float>();
        public SettingsValue<float> musicVolume = new SettingsValue<float>();
        public SettingsValue<float> voiceVolume = new SettingsValue<float>();
        public SettingsValue<float> combatVolume = new SettingsValue<float>();

        // Video
        public SettingsValue<float> gamma = new SettingsValue<float>();
        /// <summary>
        /// Changes to this field and to fullScreen run _ApplyScreen; no other field gets a listener
        /// in this class.
        /// </summary>
        public SettingsValue<Resolution> resolution = new SettingsValue<Resolution>();
        public SettingsValue<bool> fullScreen = new SettingsValue<bool>();
        public SettingsValue<bool> vSync = new SettingsValue<bool>();

        // Controls
        public SettingsValue<bool> invertVertical = new SettingsValue<bool>();
        public SettingsValue<float> mouseSensitivityLevel = new SettingsValue<float>();
        public SettingsValue<float> joySensitivityLevel = new SettingsValue<float>();
        public SettingsValue<float> vibrationLevel = new SettingsValue<float>();
        public SettingsValue<bool> useXInput = new SettingsValue<bool>();
        public SettingsValue<bool> preferThirdPersonSinglePlayer = new SettingsValue<bool>();

        // Online. An empty region lets the network pick one; a negative key means no privacy key.
        public SettingsValue<string> regionCode = new SettingsValue<string>();
        public SettingsValue<bool> usePrivacy = new SettingsValue<bool>();
        public SettingsValue<int> hostPrivacyKey = new SettingsValue<int>();
        public SettingsValue<int> joinPrivacyKey = new SettingsValue<int>();

        // Streaming
        public SettingsValue<bool> streamerMode = new SettingsValue<bool>();
        public SettingsValue<string> twitchUser = new SettingsValue<string>();
        public SettingsValue<string> twitchChannel = new SettingsValue<string>();
        public SettingsValue<string> twitchKey = new SettingsValue<string>();
        public SettingsValue<string> twitchCommandPrefix = new SettingsValue<string>();

        public GameSettings()
        {
            // Listening first, so the screen has changed when later listeners hear of it.
            resolution.OnValueChanged += _ApplyScreen;
            fullScreen.OnValueChanged += _ApplyScreen;
            // Runs after the subscriptions, so the default resolution and full screen reach
            // Screen.SetResolution during construction.
            Reset();
        }

        /// <summary>
        /// Back to the defaults; every setting raises its OnValueChanged.
        /// </summary>
        public void Reset()
        {
            // The audio volumes start at 1, the top of their 0..1 range.
            soundVolume.Value = 1f;
            musicVolume.Value = 1f;
            voiceVolume.Value = 1f;
            combatVolume.Value = 1f;

            gamma.Value = 1f;
            // Takes the display's current mode, so the default can differ from one machine to the
            // next. Because resolution is assigned before fullScreen, _ApplyScreen may run twice,
            // the first time with fullScreen still at its old value.
            resolution.Value = Screen.currentResolution;
            fullScreen.Value = true;
            vSync.Value = true;

            invertVertical.Value = false;
            mouseSensitivityLevel.Value = 1f;
            joySensitivityLevel.Value = 1f;
            vibrationLevel.Value = 1f;
            useXInput.Value = true;
            preferThirdPersonSinglePlayer.Value = false;

            regionCode.Value = string.Empty;
            usePrivacy.Value = false;
            hostPrivacyKey.Value = -1;
            joinPrivacyKey.Value = -1;

            streamerMode.Value = false;
            twitchUser.Value = string.Empty;
            twitchChannel.Value = string.Empty;
            twitchKey.Value = string.Empty;
            twitchCommandPrefix.Value = "!";
        }

        /// <summary>
        /// Builds a new object and fills it through the overload below, so both methods give the
        /// same keys.
        /// </summary>
        public BSONObject Serialize()
        {
            var bsonObject = new BSONObject();
            Serialize(bsonObject);
            return bsonObject;
        }

        /// <summary>
        /// Writes one key per setting into the caller's object, named as the field. Deserialize
        /// must use the same names, or a saved value is never read back and that setting keeps its
        /// current value.
        /// </summary>
        public void Serialize(BSONObject bsonObject)
        {
            bsonObject["soundVolume"] = soundVolume.Value;
            bsonObject["musicVolume"] = musicVolume.Value;
            bsonObject["voiceVolume"] = voiceVolume.Value;
            bsonObject["combatVolume"] = combatVolume.Value;

            bsonObject["gamma"] = gamma.Value;
            // Resolution is a struct, so it is stored as a nested object; 1920 x 1080 at 60 Hz
            // becomes {width: 1920, height: 1080, refreshRate: 60}.
            var res = new BSONObject();
            res["width"] = resolution.Value.width;
            res["height"] = resolution.Value.height;
            res["refreshRate"] = resolution.Value.refreshRate;
            bsonObject["resolution"] = res;
            bsonObject["fullScreen"] = fullScreen.Value;
            bsonObject["vSync"] = vSync.Value;

            bsonObject["invertVertical"] = invertVertical.Value;
            bsonObject["mouseSensitivityLevel"] = mouseSensitivityLevel.Value;
            bsonObject["joySensitivityLevel"] = joySensitivityLevel.Value;
            bsonObject["vibrationLevel"] = vibrationLevel.Value;
            bsonObject["useXInput"] = useXInput.Value;
            bsonObject["preferThirdPersonSinglePlayer"] = preferThirdPersonSinglePlayer.Value;

            bsonObject["regionCode"] = regionCode.Value;
            bsonObject["usePrivacy"] = usePrivacy.Value;
            bsonObject["hostPrivacyKey"] = hostPrivacyKey.Value;
            bsonObject["joinPrivacyKey"] = joinPrivacyKey.Value;

            bsonObject["streamerMode"] = streamerMode.Value;
            bsonObject["twitchUser"] = twitchUser.Value;
            bsonObject["twitchChannel"] = twitchChannel.Value;
            bsonObject["twitchKey"] = twitchKey.Value;
            bsonObject["twitchCommandPrefix"] = twitchCommandPrefix.Value;
        }

        /// <summary>
        /// Only keys that are found change a setting, so an empty object changes nothing and an
        /// older save with fewer keys keeps the current values for the rest; call Reset first to
        /// get the defaults for those instead.
        /// </summary>
        public void Deserialize(BSONObject bsonObject)
        {
            _Read(bsonObject, "soundVolume", soundVolume);
            _Read(bsonObject, "musicVolume", musicVolume);
            _Read(bsonObject, "voiceVolume", voiceVolume);
            _Read(bsonObject, "combatVolume", combatVolume);

            _Read(bsonObject, "gamma", gamma);
            BSONValue value;
            // Skipped unless the key holds a nested object. The three parts are then set as one
            // new Resolution, so _ApplyScreen runs once for the size rather than once per part.
            if (bsonObject.TryGetValue("resolution", out value) && value is BSONObject res)
            {
                resolution.Value = new Resolution
                {
                    width = res["width"],
                    height = res["height"],
                    refreshRate = res["refreshRate"]
                };
            }
            // Read after resolution, so as in Reset the screen may be applied once for each of the
            // two changes.
            _Read(bsonObject, "fullScreen", fullScreen);
            _Read(bsonObject, "vSync", vSync);

            _Read(bsonObject, "invertVertical", invertVertical);
            _Read(bsonObject, "mouseSensitivityLevel", mouseSensitivityLevel);
            _Read(bsonObject, "joySensitivityLevel", joySensitivityLevel);
            _Read(bsonObject, "vibrationLevel", vibrationLevel);
            _Read(bsonObject, "useXInput", useXInput);
            _Read(bsonObject, "preferThirdPersonSinglePlayer", preferThirdPersonSinglePlayer);

            _Read(bsonObject, "regionCode", regionCode);
            _Read(bsonObject, "usePrivacy", usePrivacy);
            _Read(bsonObject, "hostPrivacyKey", hostPrivacyKey);
            _Read(bsonObject, "joinPrivacyKey", joinPrivacyKey);

            _Read(bsonObject, "streamerMode", streamerMode);
            _Read(bsonObject, "twitchUser", twitchUser);
            _Read(bsonObject, "twitchChannel", twitchChannel);
            _Read(bsonObject, "twitchKey", twitchKey);
            _Read(bsonObject, "twitchCommandPrefix", twitchCommandPrefix);
        }

        /// <summary>
        /// Reads both settings each time, so one handler serves a change to either one, and the
        /// refresh rate goes along with the size.
        /// </summary>
        private void _ApplyScreen()
        {
            Screen.SetResolution(resolution.Value.width, resolution.Value.height, fullScreen.Value, resolution.Value.refreshRate);
        }

        /// <summary>
        /// BSON stores floating point only as 64-bit doubles, so the value is read as doubleValue
        /// and narrowed back to float; 0.8f widens to 0.800000011920929 when saved and narrows back
        /// to exactly 0.8f.
        /// </summary>
        private static void _Read(BSONObject bsonObject, string key, SettingsValue<float> setting)
        {
            BSONValue value;
            if (bsonObject.TryGetValue(key, out value))
                setting.Value = (float)value.doubleValue;
        }

        /// <summary>
        /// A missing key leaves the setting as it is and raises no change.
        /// </summary>
        private static void _Read(BSONObject bsonObject, string key, SettingsValue<bool> setting)
        {
            BSONValue value;
            if (bsonObject.TryGetValue(key, out value))
                setting.Value = value.boolValue;
        }

        /// <summary>
        /// Used by the two privacy keys, so a key of -1 comes back as -1.
        /// </summary>
        private static void _Read(BSONObject bsonObject, string key, SettingsValue<int> setting)
        {
            BSONValue value;
            if (bsonObject.TryGetValue(key, out value))
                setting.Value = value.int32Value;
        }

        /// <summary>
        /// Used for the region code and the streaming strings; whatever stringValue returns is
        /// assigned as it is.
        /// </summary>
        private static void _Read(BSONObject bsonObject, string key, SettingsValue<string> setting)
        {
            BSONValue value;
            if (bsonObject.TryGetValue(key, out value))
                setting.Value = value.stringValue;
        }
    }
}
