/*
 * Rewired user data store that keeps controller map bindings in a JSON-serializable object and
 * converts that object to and from UTF-8 bytes for the platform storage. BindingsMapSaveData
 * holds, for each controller type, a list of entries that pair a category name with map JSON, plus
 * lookup caches. Save captures InputManager's overridden maps into it. Load and the controller
 * events apply its entries to Rewired players. A dirty flag records changes, so SaveToStorage asks
 * the platform to write only when needed. Loading starts from OnInitialize once Rewired and the
 * storage are both ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Rewired;
using Rewired.Data;
using TalviNix.DevCon;
using UnityEngine;

namespace TalviNix.Utils
{
    public class RewiredUserData_PlatformStorage : UserDataStore
    {
        /// <summary>
        /// JsonUtility serializes only the three public lists. The caches are private dictionaries,
        /// rebuilt lazily by GetData after each UpdateFromJson.
        /// </summary>
        [Serializable]
        public class BindingsMapSaveData
        {
            [Serializable]
            public class EntryData
            {
                /// <summary>
                /// categoryName is the lookup key. data holds that category's map JSON, or an empty
                /// string after a reset.
                /// </summary>
                public string categoryName;
                public string data;
            }

            public List<EntryData> mouseData = new List<EntryData>();
            public List<EntryData> keyData = new List<EntryData>();
            public List<EntryData> joyData = new List<EntryData>();

            /// <summary>
            /// Each cache maps a category name to the same entry object held in the matching list,
            /// so changing one changes the other.
            /// </summary>
            private Dictionary<string, EntryData> _mouseCache = new Dictionary<string, EntryData>();
            private Dictionary<string, EntryData> _joyCache = new Dictionary<string, EntryData>();
            private Dictionary<string, EntryData> _keyCache = new Dictionary<string, EntryData>();

            /// <summary>
            /// Checks the cache first, then scans the list for an exact, case-sensitive category
            /// name and caches a hit. Misses are not cached, so an entry added later is found on
            /// the next call. Controller types other than keyboard, mouse and joystick return null.
            /// </summary>
            public EntryData GetData(ControllerType controllerType, string categoryName)
            {
                EntryData result = null;
                switch (controllerType)
                {
                    case ControllerType.Keyboard:

                        if (_keyCache.TryGetValue(categoryName, out result))
                        {
                            return result;
                        }

                        result = keyData.Find(e => { return e.categoryName.Equals(categoryName); });
                        if (result != null)
                        {
                            _keyCache.Add(categoryName, result);
                        }

                        break;
                    case ControllerType.Mouse:

                        if (_mouseCache.TryGetValue(categoryName, out result))
                        {
                            return result;
                        }

                        result = mouseData.Find(e => { return e.categoryName.Equals(categoryName); });
                        if (result != null)
                        {
                            _mouseCache.Add(categoryName, result);
                        }

                        break;
                    case ControllerType.Joystick:
                        if (_joyCache.TryGetValue(categoryName, out result))
                        {
                            return result;
                        }

                        result = joyData.Find(e => { return e.categoryName.Equals(categoryName); });

                        if (result != null)
                        {
                            _joyCache.Add(categoryName, result);
                        }


                        break;
                }

                return result;
            }

            /// <summary>
            /// Updates an existing entry in place, which keeps any cached reference current.
            /// Otherwise it appends a new entry for keyboard, mouse or joystick and drops the data
            /// for any other type.
            /// </summary>
            public void AddData(ControllerType controllerType, string categoryName, string data)
            {
                EntryData entry = GetData(controllerType, categoryName);
                if (entry == null)
                {
                    entry = new EntryData();
                    entry.categoryName = categoryName;
                    entry.data = data;
                    switch (controllerType)
                    {
                        default:
                            return;
                        case ControllerType.Joystick:
                            joyData.Add(entry);
                            return;
                        case ControllerType.Keyboard:
                            keyData.Add(entry);
                            return;
                        case ControllerType.Mouse:
                            mouseData.Add(entry);
                            return;
                    }
                }

                entry.categoryName = categoryName;
                entry.data = data;
            }

            /// <summary>
            /// FromJsonOverwrite fills a fresh instance, so lists missing from the JSON keep their
            /// empty defaults.
            /// </summary>
            public static BindingsMapSaveData FromJson(string json)
            {
                var data = new BindingsMapSaveData();
                JsonUtility.FromJsonOverwrite(json, data);

                return data;
            }

            /// <summary>
            /// The caches are cleared first because overwriting rebuilds the lists, and cached
            /// entries would no longer be the ones in them.
            /// </summary>
            public void UpdateFromJson(string json)
            {
                _mouseCache.Clear();
                _joyCache.Clear();
                _keyCache.Clear();
                JsonUtility.FromJsonOverwrite(json, this);
            }

            public string ToJson()
            {
                return JsonUtility.ToJson(this);
            }

            public bool IsEmpty()
            {
                return keyData.Count + mouseData.Count + joyData.Count == 0;
            }

            /// <summary>
            /// Any other controller type counts as empty, which makes _UpdateCategoryEntry skip it.
            /// </summary>
            public bool IsEmpty(ControllerType controllerType)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard:
                        return keyData.Count == 0;
                    case ControllerType.Mouse:
                        return mouseData.Count == 0;
                    case ControllerType.Joystick:
                        return joyData.Count == 0;
                }

                return true;
            }
        }

        /// <summary>
        /// Replaced with a new instance in Awake, OnInitialize and ResetData, so a reference kept
        /// from earlier does not see later data.
        /// </summary>
        public BindingsMapSaveData MapSaveData { get; set; }

        /// <summary>
        /// Set by Save and ResetControllerMap; cleared by Load and SaveToStorage.
        /// </summary>
        private bool _dirtyUserStorage;

        /// <summary>
        /// Creates an empty store so MapSaveData is set before OnInitialize runs, and registers
        /// this object as a provider with DevConsole.
        /// </summary>
        private void Awake()
        {
            MapSaveData = new BindingsMapSaveData();
            DevConsole.Instance.RegisterProvider(this);
        }

        /// <summary>
        /// Starts again from an empty store and moves loading into a coroutine that first waits for
        /// Rewired and the platform storage.
        /// </summary>
        protected override void OnInitialize()
        {
            MapSaveData = new BindingsMapSaveData();
            StartCoroutine(_LoadRoutine());
        }

        /// <summary>
        /// Stores an empty map string for the category, which _UpdateCategoryEntry treats as
        /// nothing to apply, and then reloads Rewired's default maps. Re-applying the three
        /// categories afterwards restores the saved maps that LoadDefaultMaps replaced, while the
        /// reset category keeps its defaults. Keyboard and mouse affect only InputManager's
        /// keyboard-and-mouse player. Any other type reloads defaults for every player and
        /// re-applies joystick entries.
        /// </summary>
        public void ResetControllerMap(ControllerType controllerType, string categoryEntry)
        {
            MapSaveData.AddData(controllerType, categoryEntry, String.Empty);
            InputManager.Instance.SaveControllerMap(null, controllerType, categoryEntry);
            if (controllerType == ControllerType.Mouse || controllerType == ControllerType.Keyboard)
            {
                if (InputManager.Instance.KeyboardAndMousePlayer != null)
                {
                    InputManager.Instance.KeyboardAndMousePlayer.controllers.maps.LoadDefaultMaps(controllerType);
                    try
                    {
                        _UpdateCategoryEntry(InputManager.Instance.KeyboardAndMousePlayer, controllerType, "GameBoss");
                        _UpdateCategoryEntry(InputManager.Instance.KeyboardAndMousePlayer, controllerType, "GameVikings3RDP");
                        _UpdateCategoryEntry(InputManager.Instance.KeyboardAndMousePlayer, controllerType, "GameVikings");
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
            else
            {
                foreach (Player player in ReInput.players.GetPlayers(true))
                {
                    player.controllers.maps.LoadDefaultMaps(controllerType);
                }

                // Errors while applying maps are logged and caught here, so the dirty flag below
                // is still set.
                try
                {
                    foreach (Player playerController in ReInput.players.GetPlayers(true))
                    {
                        _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameBoss");
                        _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameVikings3RDP");
                        _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameVikings");
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
            }

            _dirtyUserStorage = true;
        }

        /// <summary>
        /// Does nothing when the store has no entries. Otherwise it swaps in an empty store and
        /// calls Load, which then applies nothing but clears the dirty flag.
        /// </summary>
        public void ResetData()
        {
            BindingsMapSaveData replace = new BindingsMapSaveData();
            if (MapSaveData.IsEmpty())
            {
                return;
            }

            MapSaveData = replace;
            Load();
        }

        /// <summary>
        /// Players and the platform storage must both be ready before control maps are loaded.
        /// </summary>
        private IEnumerator _LoadRoutine()
        {
            yield return new WaitUntil(() => ReInput.isReady);
            yield return new WaitUntil(() => PlatformManager.Instance.Storage.IsReady());
            PlatformManager.Instance.Storage.LoadControlMaps();
        }

        /// <summary>
        /// Overwrites the store from UTF-8 JSON and applies it to players, unless it holds no
        /// entries at all. The dirty flag is left as it was.
        /// </summary>
        public void UpdateSaveFromBytes(byte[] bytes)
        {
            var json = Encoding.UTF8.GetString(bytes);
            MapSaveData.UpdateFromJson(json);
            if (!MapSaveData.IsEmpty())
            {
                Load();
            }
        }

        public byte[] GetBytesFromData()
        {
            var json = MapSaveData.ToJson();
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Re-applies saved joystick entries to every player. _UpdateCategoryEntry adds the map to
        /// each connected joystick, so the new one receives it too.
        /// </summary>
        protected override void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            foreach (Player playerController in ReInput.players.GetPlayers(true))
            {
                _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameBoss");
                _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameVikings3RDP");
                _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameVikings");
            }
        }

        protected override void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
        }

        /// <summary>
        /// Applies saved entries for the three categories to each player. Keyboard and mouse maps
        /// are applied only when the player has that device; joystick maps are applied always. An
        /// exception stops the remaining players and categories and is logged, and the dirty flag
        /// is cleared either way.
        /// </summary>
        public override void Load()
        {
            try
            {
                foreach (Player playerController in ReInput.players.GetPlayers(true))
                {
                    if (playerController.controllers.hasKeyboard)
                    {
                        _UpdateCategoryEntry(playerController, ControllerType.Keyboard, "GameBoss");
                        _UpdateCategoryEntry(playerController, ControllerType.Keyboard, "GameVikings3RDP");
                        _UpdateCategoryEntry(playerController, ControllerType.Keyboard, "GameVikings");
                    }

                    if (playerController.controllers.hasMouse)
                    {
                        _UpdateCategoryEntry(playerController, ControllerType.Mouse, "GameBoss");
                        _UpdateCategoryEntry(playerController, ControllerType.Mouse, "GameVikings3RDP");
                        _UpdateCategoryEntry(playerController, ControllerType.Mouse, "GameVikings");
                    }

                    _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameBoss");
                    _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameVikings3RDP");
                    _UpdateCategoryEntry(playerController, ControllerType.Joystick, "GameVikings");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }

            _dirtyUserStorage = false;
        }

        /// <summary>
        /// Narrower form that applies one category for one controller type. Unlike Load, it leaves
        /// the dirty flag unchanged.
        /// </summary>
        public void Load(ControllerType controllerType, string categoryName)
        {
            Debug.Log("Load");
            try
            {
                foreach (Player playerController in ReInput.players.GetPlayers(true))
                {
                    switch (controllerType)
                    {
                        case ControllerType.Keyboard:
                            if (playerController.controllers.hasKeyboard)
                            {
                                _UpdateCategoryEntry(playerController, ControllerType.Keyboard, categoryName);
                            }

                            break;
                        case ControllerType.Mouse:
                            if (playerController.controllers.hasMouse)
                            {
                                _UpdateCategoryEntry(playerController, ControllerType.Mouse, categoryName);
                            }

                            break;
                        case ControllerType.Joystick:
                            _UpdateCategoryEntry(playerController, ControllerType.Joystick, categoryName);
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Returns with no change when the type has no entries, the category is missing, or its
        /// data is empty. Keyboard and mouse data is full map JSON, added to the player's keyboard
        /// or mouse. Joystick data is a template map, converted for each connected joystick and
        /// added to every one of them, not only those assigned to the player.
        /// </summary>
        private void _UpdateCategoryEntry(Player player, ControllerType controllerType, string entryType)
        {
            if (MapSaveData.IsEmpty(controllerType))
            {
                return;
            }

            BindingsMapSaveData.EntryData mapString = MapSaveData.GetData(controllerType, entryType);
            if (mapString == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(mapString.data))
            {
                return;
            }

            switch (controllerType)
            {
                case ControllerType.Keyboard:
                    player.controllers.maps.AddMapFromJson(controllerType, player.controllers.Keyboard.id, mapString.data);
                    return;
                case ControllerType.Mouse:
                    player.controllers.maps.AddMapFromJson(controllerType, player.controllers.Mouse.id, mapString.data);
                    return;
                case ControllerType.Joystick:
                    ControllerTemplateMap data = ControllerTemplateMap.FromJson(mapString.data);
                    foreach (Controller controller in ReInput.controllers.Joysticks)
                    {
                        player.controllers.maps.AddMap(controller, data.ToControllerMap(controller));
                    }

                    return;
            }
        }

        /// <summary>
        /// Writes through the platform only when something changed since the last load or write,
        /// then clears the flag.
        /// </summary>
        public void SaveToStorage()
        {
            if (_dirtyUserStorage)
            {
                PlatformManager.Instance.Storage.SaveControlMaps();
            }

            _dirtyUserStorage = false;
        }

        /// <summary>
        /// Captures the overridden maps of the three categories into the store. Keyboard and mouse
        /// maps are captured only when InputManager has a keyboard-and-mouse player, and joystick
        /// maps only when Rewired returns player 0. The store is marked dirty even when nothing was
        /// captured; SaveToStorage does the actual write.
        /// </summary>
        public override void Save()
        {
            if (InputManager.Instance.KeyboardAndMousePlayer != null)
            {
                _OverrideCategoryEntry(ControllerType.Keyboard, "GameBoss");
                _OverrideCategoryEntry(ControllerType.Keyboard, "GameVikings3RDP");
                _OverrideCategoryEntry(ControllerType.Keyboard, "GameVikings");

                _OverrideCategoryEntry(ControllerType.Mouse, "GameBoss");
                _OverrideCategoryEntry(ControllerType.Mouse, "GameVikings3RDP");
                _OverrideCategoryEntry(ControllerType.Mouse, "GameVikings");
            }


            if (ReInput.players.GetPlayer(0) != null)
            {
                _OverrideCategoryEntry(ControllerType.Joystick, "GameBoss");
                _OverrideCategoryEntry(ControllerType.Joystick, "GameVikings3RDP");
                _OverrideCategoryEntry(ControllerType.Joystick, "GameVikings");
            }

            _dirtyUserStorage = true;
        }

        /// <summary>
        /// Keyboard and mouse maps are stored as full map JSON. Any other type is first turned into
        /// a gamepad template map, so that _UpdateCategoryEntry can rebuild it for any joystick. A
        /// null map leaves the stored entry as it was.
        /// </summary>
        private void _OverrideCategoryEntry(ControllerType controllerType, string categoryName)
        {
            if (controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
            {
                ControllerMap myKeyboardMap = InputManager.Instance.GetOverridenControllerMap(controllerType, categoryName);

                if (myKeyboardMap == null)
                {
                    return;
                }

                var keyData = myKeyboardMap.ToJsonString();
                MapSaveData.AddData(controllerType, categoryName, keyData);
                InputManager.Instance.SaveControllerMap(null, controllerType, categoryName);
            }
            else
            {
                ControllerMap myMap = InputManager.Instance.GetOverridenControllerMap(controllerType, categoryName);
                if (myMap == null)
                {
                    return;
                }

                var data = myMap.ToControllerTemplateMap<IGamepadTemplate>().ToJsonString();
                MapSaveData.AddData(controllerType, categoryName, data);
                InputManager.Instance.SaveControllerMap(null, controllerType, categoryName);
            }
        }


        /// <summary>
        /// The per-player and per-controller Rewired hooks are empty, so all loading and saving
        /// goes through Load, Save and the category entries.
        /// </summary>
        public override void LoadControllerData(int playerId, ControllerType controllerType, int controllerId)
        {
        }

        public override void LoadControllerData(ControllerType controllerType, int controllerId)
        {
        }

        public override void LoadInputBehavior(int playerId, int behaviorId)
        {
        }

        public override void LoadPlayerData(int playerId)
        {
        }

        public override void SaveControllerData(int playerId, ControllerType controllerType, int controllerId)
        {
        }

        public override void SaveControllerData(ControllerType controllerType, int controllerId)
        {
        }

        public override void SaveInputBehavior(int playerId, int behaviorId)
        {
        }

        public override void SavePlayerData(int playerId)
        {
        }
    }
}
