using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace TalviNix
{
    /// <summary>
    ///     Cross-platform data saving and retrieval API. Can use platform specific saving methods, online resources or
    ///     simple local saving of files. The default implementation is local files.
    /// </summary>
    public class PlatformStorage : MonoBehaviour
    {
        /// <summary>
        /// Seconds of real time to wait before each save pass and between the individual file
        /// writes. Real time is used so that a timeScale of 0 while paused does not stall saving.
        /// </summary>
        public float savingInterval;
        public string mountName = "Bossgard";
        public string settingsFile = "Settings";
        public string progressionFile = "Progression";
        public string dataFile = "Data";
        public string controlMapsFile = "ControlMaps";

        /// <summary>
        /// Each flag is a separate bit so that several pending saves can be merged into the single
        /// _dirtyFlags mask.
        /// </summary>
        protected const int c_FlagSettings = 1;
        protected const int c_FlagProgression = 1 << 1;
        protected const int c_FlagInventory = 1 << 2;
        protected const int c_FlagControlMaps = 1 << 3;

        /// <summary>
        /// This bitmask lists the files still waiting to be written. A bit is cleared only after
        /// its write reports success.
        /// </summary>
        protected int _dirtyFlags = 0;

        /// <summary>
        /// Called when settings have been loaded.
        /// </summary>
        public Action OnSettingsLoaded;

        /// <summary>
        /// Called when the inventory is loaded.
        /// </summary>
        public Action OnInventoryLoaded;


        protected Coroutine _saveRoutine = null;
        /// <summary>
        /// Sets the requested bits and starts the save coroutine only if one is not already
        /// running. Calls that arrive during the wait are merged into the next pass. For example,
        /// SaveSettings then SaveInventory within one interval gives mask 0b101, and both are
        /// written in the same pass.
        /// </summary>
        protected virtual void _Save(int flags)
		{
			_dirtyFlags |= flags;

			if (_saveRoutine == null)
				_saveRoutine = StartCoroutine(_SaveRoutine());
		} // _Save

        protected virtual IEnumerator _SaveRoutine()
        {
            // The loop repeats while any bit is still set. A write that keeps failing therefore
            // keeps its bit and is retried every interval for as long as it fails.
            while (_dirtyFlags != 0)
            {
                yield return new WaitForSecondsRealtime(savingInterval);
                // Waiting for end of frame puts the write after rendering, once this frame's state
                // changes are complete.
                yield return new WaitForEndOfFrame();

                if ((_dirtyFlags & c_FlagSettings) != 0)
					if (_SaveSettings())
					{
						_dirtyFlags &= ~c_FlagSettings;

						// Spreads the writes over separate intervals so that several files are
						// never written in the same frame.
						yield return new WaitForSecondsRealtime(savingInterval);
						yield return new WaitForEndOfFrame();
					}
				
				if ((_dirtyFlags & c_FlagProgression) != 0)
					if (_SaveProgression())
					{
						_dirtyFlags &= ~c_FlagProgression;

						yield return new WaitForSecondsRealtime(savingInterval);
						yield return new WaitForEndOfFrame();
					}
				
                if ((_dirtyFlags & c_FlagInventory) != 0)
					if (_SaveInventory())
					{
						_dirtyFlags &= ~c_FlagInventory;

						yield return new WaitForSecondsRealtime(savingInterval);
						yield return new WaitForEndOfFrame();
					}
				
                // Control maps are checked last, so no extra wait follows them; the loop condition
                // decides whether another pass is needed.
                if ((_dirtyFlags & c_FlagControlMaps) != 0)
					if (_SaveControlMaps())
					{
						_dirtyFlags &= ~c_FlagControlMaps;
					}
            }

            // Clearing this lets the next _Save start a fresh coroutine. It is reached only once
            // every bit has been saved.
            _saveRoutine = null;
        } // _SaveRoutine

        /// <summary>
        /// Checks if the storage device is ready to be accessed.
        /// </summary>
        /// <returns>If the storage device is ready.</returns>
        virtual public bool IsReady()
        {
            return true;
        } // IsReady

        /// <summary>
        /// Callback for current user changed.
        /// </summary>
        virtual public void OnUserChanged()
        {

        } // OnUserChanged

        /// <summary>
        /// Save current game settings.
        /// </summary>
        public void SaveSettings()
        {
            _Save(c_FlagSettings);
        } // SaveSettings

        /// <summary>
        /// Save current progression file.
        /// </summary>
        public void SaveProgression()
        {
            _Save(c_FlagProgression);
        } // SaveProgression

        /// <summary>
        /// Save current inventory file.
        /// </summary>
        public void SaveInventory()
        {
            _Save(c_FlagInventory);
        } // SaveInventory

        /// <summary>
        /// Save current custom controls.
        /// </summary>
        public void SaveControlMaps()
        {
            _Save(c_FlagControlMaps);
        } // SaveControlMaps   

        /// <summary>
        /// Load the last saved Settings.
        /// </summary>
        virtual public bool LoadSettings()
        {
            return false;
        } // LoadSettings

        /// <summary>
        /// Load the last saved Progression.
        /// </summary>
        virtual public bool LoadProgression()
        {
            return false;
        } // LoadProgression

        /// <summary>
        /// Load the last saved Inventory.
        /// </summary>
        virtual public bool LoadInventory()
        {
            // Nothing is stored here, so the inventory is reported loaded as it is, which lets the
            // listeners (preowned items, campaigns) add their items.
            _OnInventoryLoaded();
            return false;
        } // LoadInventory

        /// <summary>
        /// Load the last saved Control Maps.
        /// </summary>
        virtual public bool LoadControlMaps ()
        {
            return false;
        } // LoadControlMaps

        
        /// <summary>
        /// Returning false keeps the dirty bit set so the write is retried. The base version always
        /// returns true.
        /// </summary>
        protected virtual bool _SaveProgression()
        {
            return true;
        } // _SaveProgression

		protected virtual bool _SaveSettings()
		{
			return true;
		} // _SaveSettings

		protected virtual bool _SaveInventory()
        {
            return true;
        } // _SaveInventory
        
		protected virtual bool _SaveControlMaps()
		{
			return true;
		} // _SaveControlMaps

        protected virtual void _OnSettingsLoaded()
		{
            if (OnSettingsLoaded != null)
                OnSettingsLoaded();
		} // _OnSettingsLoaded

        protected virtual void _OnInventoryLoaded()
        {
			if (OnInventoryLoaded != null)
				OnInventoryLoaded();
        } // _OnInventoryLoaded



        protected void _SaveLocalFile (string fileName, byte[] buffer)
        {
            // All local files go in the mountName folder under persistentDataPath, and the folder
            // is created on first save.
            string path = Application.persistentDataPath + "/" + mountName;
            if ( !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = path + "/" + fileName;
            // FileMode.Create truncates any existing file, so each save replaces the previous
            // contents completely.
            using (Stream stream = File.Open(path, FileMode.Create))
            {
                stream.Write(buffer, 0, buffer.Length);
            }
        } // _SaveLocalFile

        /// <summary>
        /// Returns null when the file is missing or empty, so callers can treat both cases as
        /// having no saved data.
        /// </summary>
        protected byte[] _LoadLocalFile (string fileName)
        {
            string path = string.Format("{0}/{1}/{2}", Application.persistentDataPath, mountName, fileName);
            if (!File.Exists(path)) return null;

            using (Stream response = File.Open(path, FileMode.Open))
            {
                int bufferSize = (int) response.Length;
                byte[] loadBuffer = new byte[bufferSize];

                int bytes;
                int index = 0;
                while ((bytes = response.Read(loadBuffer, index, bufferSize - index)) > 0) index += bytes;

                return bufferSize > 0 ? loadBuffer : null;
            }
        } // _LoadLocalFile

        /// <summary>
        /// The path is built with a .bson extension added, so the extension must not be included in
        /// fileName. A missing file is ignored.
        /// </summary>
        public static void Delete(string path, string fileName)
        {
            string file = path + System.IO.Path.DirectorySeparatorChar + fileName + ".bson";
            if (System.IO.File.Exists(file))
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
