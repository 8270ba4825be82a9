/*
 * Stores the game's settings, control maps, progression and inventory as Steam Remote Storage
 * files. Each load reads the whole file into a buffer and deserializes it. When a file is missing,
 * settings, control maps and inventory are seeded with defaults and written back, while
 * progression is left absent. Progression and inventory pass through Translator with the active
 * user's SteamID string on both save and load, which is why IsReady also requires an active user.
 * Saves are synchronous except for progression, which is written asynchronously and checked only
 * for IO failure.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using PlayFab;
using PlayFab.ClientModels;
using TalviNix.Utils;
using TalviNix.Progression;
using TalviNix.Serialization;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class SteamStorage : PlatformStorage
    {
        /// <summary>
        /// Tracks the pending asynchronous progression write. It is created in OnEnable so
        /// _SaveProgression can bind its API call to it.
        /// </summary>
        private Steamworks.CallResult<Steamworks.RemoteStorageFileWriteAsyncComplete_t> _OnRemoteStorageFileWriteAsyncCompleteCallResult;

        void OnEnable()
        {
            _OnRemoteStorageFileWriteAsyncCompleteCallResult = Steamworks.CallResult<Steamworks.RemoteStorageFileWriteAsyncComplete_t>.Create(_OnRemoteStorageFileWriteAsyncComplete);
        }

        public override void OnUserChanged()
        {
            base.OnUserChanged();
        }

        // All these do need to return false/true as to not break
        // the data load chain

        public override bool IsReady()
        {
            // Ready requires both Steam and an active user, because progression and inventory are
            // keyed on that user's SteamID.
            return SteamManager.Initialized && PlatformManager.Instance.Users.GetActiveUser() != null;
        }

        // LOAD ////////////////////////////////////////////////////////////////

        public override bool LoadSettings()
        {
            // Returns true after loading or seeding, and fires the loaded event in both cases. No
            // Steam, or an existing but empty file, returns false without firing it.
            if (SteamManager.Initialized)
            {
                if (Steamworks.SteamRemoteStorage.FileExists(settingsFile))
                {
                    int fileSize = Steamworks.SteamRemoteStorage.GetFileSize(settingsFile);
                    // A zero-size file falls through to the final false instead of being reseeded.
                    if (fileSize != 0)
                    {
                        byte[] file = new byte[fileSize];
                        Steamworks.SteamRemoteStorage.FileRead(settingsFile, file, fileSize);
                        PlatformManager.Instance.GameSettings.Deserialize(SimpleBSON.Load(file));

                        _OnSettingsLoaded();

                        return true;
                    }
                }
                else
                {
                    PlatformManager.Instance.GameSettings.Reset();
                    SaveSettings(); // Seed the file

                    _OnSettingsLoaded();

                    return true;
                }
            }

            return false;
        }

        public override bool LoadControlMaps()
        {
            if (!ReInput.isReady)
            {
                return false;
            }

            // The control maps file holds exactly the bytes this Rewired data store produces and
            // consumes.
            RewiredUserData_PlatformStorage rewiredPlatfromStorage = ReInput.userDataStore as RewiredUserData_PlatformStorage;
            
            if (SteamManager.Initialized)
            {
                if (Steamworks.SteamRemoteStorage.FileExists(controlMapsFile))
                {
                    int fileSize = Steamworks.SteamRemoteStorage.GetFileSize(controlMapsFile);
                    if (fileSize != 0)
                    {
                        byte[] file = new byte[fileSize];
                        Steamworks.SteamRemoteStorage.FileRead(controlMapsFile, file, fileSize);
                        // Unlike settings, loading control maps fires no loaded event.
                        rewiredPlatfromStorage.UpdateSaveFromBytes(file);
                        return true;
                    }
                }
                else
                {
                    // Seed the file
                    rewiredPlatfromStorage.ResetData();
                    SaveControlMaps();
                    return true;
                }
            }

            return false;
        }

        public override bool LoadProgression()
        {
            if (SteamManager.Initialized)
            {
                if (Steamworks.SteamRemoteStorage.FileExists(progressionFile))
                {
                    int fileSize = Steamworks.SteamRemoteStorage.GetFileSize(progressionFile);
                    if (fileSize != 0)
                    {
                        byte[] file = new byte[fileSize];
                        Steamworks.SteamRemoteStorage.FileRead(progressionFile, file, fileSize);
                        
                        // The file is read as ASCII text, matching the ASCII encoding used in
                        // _SaveProgression.
                        string buffer = System.Text.Encoding.ASCII.GetString(file);
                        try
                        {
                            SteamUsers.SteamPlatformUser steamUser = PlatformManager.Instance.Users.GetActiveUser() as SteamUsers.SteamPlatformUser;
                            buffer = Translator.Unpack(buffer, steamUser.SteamID.ToString());

                            // A fresh instance is filled from JSON and assigned only at the end,
                            // so a decode failure leaves the current progression data untouched.
                            PlayerProgressionData progressionData = ScriptableObject.CreateInstance<PlayerProgressionData>();
                            JsonUtility.FromJsonOverwrite(buffer, progressionData);
                            ProgressionManager.PlayerProgressionData = progressionData;
                            return true;
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogWarning("[SteamStorage] Error decrypting progression data! " + e.ToString());
                            return false;
                        }
                    }
                }
                else
                {
                    // Steam doesnt need to generate it here
                    return false;
                }
            }

            return false;
        }

        public override bool LoadInventory()
        {
            if (SteamManager.Initialized)
            {
                if (Steamworks.SteamRemoteStorage.FileExists(dataFile))
                {
                    int fileSize = Steamworks.SteamRemoteStorage.GetFileSize(dataFile);
                    if (fileSize != 0)
                    {
                        byte[] file = new byte[fileSize];
                        Steamworks.SteamRemoteStorage.FileRead(dataFile, file, fileSize);

                        // A decode error returns false without firing the loaded event.
                        try
                        {
                            SteamUsers.SteamPlatformUser steamUser = PlatformManager.Instance.Users.GetActiveUser() as SteamUsers.SteamPlatformUser;
                            // Unpacked with the active user's SteamID string, the same value
                            // _SaveInventory packs with.
                            byte[] unpackedData = Translator.UnpackBytes(file, steamUser.SteamID.ToString());
                            GameManagers.Inventory.Deserialize(SimpleBSON.Load(unpackedData));
                            _OnInventoryLoaded();

                            return true;
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogErrorFormat("[SteamStorage] Error decrypting user data! ({0})", e.Message);
                            return false;
                        }
                    }
                }
                else
                {
                    // Seeding writes the file, fires the loaded event and counts as loaded.
                    // Running without Steam still returns false at the end.
                    GameManagers.Inventory.Seed();
                    SaveInventory(); // Seed the file
                    _OnInventoryLoaded();
                    return true;
                }
            }
            else
            {
                // Without Steam the loaded event still fires, with the inventory left as it was.
                _OnInventoryLoaded();
            }

            return false;
        }

        // SAVE ////////////////////////////////////////////////////////////////

        protected override bool _SaveSettings()
        {
            if (SteamManager.Initialized)
            {
                // Settings are written as plain BSON with no packing, and the method reports true
                // whenever Steam is initialized.
                byte[] dataFile = SimpleBSON.Dump(PlatformManager.Instance.GameSettings.Serialize());
                Steamworks.SteamRemoteStorage.FileWrite(settingsFile, dataFile, dataFile.Length);
                return true;
            }

            return false;
        }

        protected override bool _SaveControlMaps()
        {
            if (!ReInput.isReady)
            {
                return false;
            }
            
            // Saving control maps, like loading them, needs Rewired to be ready and uses the same
            // data store cast.
            RewiredUserData_PlatformStorage rewiredPlatfromStorage = ReInput.userDataStore as RewiredUserData_PlatformStorage;
            
            if (SteamManager.Initialized)
            {
                byte[] bytes = rewiredPlatfromStorage.GetBytesFromData();
                Steamworks.SteamRemoteStorage.FileWrite(controlMapsFile, bytes, bytes.Length);
                return true;
            }

            return false;
        }

        protected override bool _SaveProgression()
        {
            if (SteamManager.Initialized)
            {
                // Prepare the data
                string data                 = JsonUtility.ToJson(ProgressionManager.PlayerProgressionData);
                SteamUsers.SteamPlatformUser  steamUser   = PlatformManager.Instance.Users.GetActiveUser() as SteamUsers.SteamPlatformUser;
                // The JSON is packed with the SteamID string and then ASCII-encoded, the reverse
                // of the steps in LoadProgression.
                data = Translator.Pack(data, steamUser.SteamID.ToString());
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                // The write is asynchronous: true is returned at once, before Steam reports the
                // outcome.
                Steamworks.SteamAPICall_t handle = Steamworks.SteamRemoteStorage.FileWriteAsync(progressionFile, buffer, (uint)buffer.Length);
                _OnRemoteStorageFileWriteAsyncCompleteCallResult.Set(handle);

                return true;
            }

            return false;
        }

        protected override bool _SaveInventory()
        {
            if (SteamManager.Initialized)
            {
                SteamUsers.SteamPlatformUser steamUser = PlatformManager.Instance.Users.GetActiveUser() as SteamUsers.SteamPlatformUser;
                // The inventory is BSON-serialized and then packed as bytes with the SteamID
                // string, mirroring LoadInventory.
                byte[] data = Translator.PackBytes(SimpleBSON.Dump(GameManagers.Inventory.Serialize()), steamUser.SteamID.ToString());
                Steamworks.SteamRemoteStorage.FileWrite(dataFile, data, data.Length);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only an IO failure is reported, as a warning, and no retry follows.
        /// </summary>
        private void _OnRemoteStorageFileWriteAsyncComplete(Steamworks.RemoteStorageFileWriteAsyncComplete_t pCallback, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Debug.LogWarning("[SteamStorage] Error write async for progression file!");
            }
        }
    }
}
