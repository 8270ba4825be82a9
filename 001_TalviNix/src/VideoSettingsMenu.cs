/*
 * Edits video settings stored in PlatformManager's GameSettings. Gamma is written to the settings
 * and a preview camera as the slider moves. Resolution, fullscreen and vsync wait in the _dirty
 * fields until OnApply writes them together, and OnBackPressed restores the last confirmed gamma
 * from _nonDirtyGamma. Start wires the controls and loads current settings, the confirm button
 * appears after any change, and the gamma preview object lives only while the menu is active.
 */
using System.Collections.Generic;
using TalviNix.Render;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix 
{
    public class VideoSettingsMenu : SimpleMenu<VideoSettingsMenu> 
    {
        public GameObject confirmButton;

        [Header("Gamma")]
        public Slider gammaSlider;
        public GameObject gammaDisplay;

        [Header("Resolution")]
        public Dropdown resDropdown;
        public Sprite resEntrySprite;

        [Header("Fullscreen")]
        public GameObject fullscreenTick;
        public Button fullScreenSelectable;

        [Header("VSync")]
        public GameObject vSyncTick;
        public Button vSyncSelectable;

        /// <summary>
        /// Last confirmed gamma, set from the settings by RefreshVisuals and by _Apply.
        /// </summary>
        float _nonDirtyGamma;
        Resolution _dirtyResolution;
        bool _dirtyFullscreen;
        bool _dirtyVsync;

        /// <summary>
        /// Maps each listed resolution to its dropdown option index; filled by
        /// _RepopulateResolutions.
        /// </summary>
        Dictionary<Resolution, int> _ddResolutions;
        GeometryDisplay _displayInstance;

        #region Unity
        void Start()
        {
            if (gammaSlider) {
                gammaSlider.onValueChanged.AddListener(OnGammaChanged);
            }

            if(resDropdown) {
                _RepopulateResolutions();
                resDropdown.onValueChanged.AddListener(OnResolutionChanged);
            }

            if (fullscreenTick){
                fullScreenSelectable.onClick.AddListener(OnFullscreenToggle);
            }

            if (vSyncTick)
            {
                vSyncSelectable.onClick.AddListener(OnVSyncToggle);
            }

            RefreshVisuals();

            // Hidden after RefreshVisuals, because setting the slider or dropdown value there
            // fires their listeners, which turn the confirm button on.
            confirmButton.SetActive(false);
        }
        #endregion

        #region Overrides
        public override void OnActivate()
        {
            base.OnActivate();
            
            // Built only when there is no live instance; after OnDeactivate destroys it, Unity's
            // null check makes the next activation build a fresh one.
            if(_displayInstance == null) {
                GameObject d = Instantiate(gammaDisplay, Vector3.up * 2000f, Quaternion.identity);
                _displayInstance = d.GetComponent<GeometryDisplay>();

                if(PlatformManager.Instance) {
                    // The preview starts from the stored gamma.
                    _displayInstance.geometryCamera.GetComponent<GammaCorrection>().gamma = PlatformManager.Instance.GameSettings.gamma.Value;
                }
            }

            _displayInstance.gameObject.SetActive(true);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            if (_displayInstance) 
            {
                Destroy(_displayInstance.gameObject);
            }
        }
        #endregion

        #region UI Callbacks
        void OnFullscreenToggle()
        {
            // Store the pending value; it is applied when the settings are confirmed
            _dirtyFullscreen = !_dirtyFullscreen;

            // Purely visual so we arent waiting for async callback to update the button
            fullscreenTick.gameObject.SetActive(_dirtyFullscreen);
            confirmButton.SetActive(true);
        }

        void OnVSyncToggle()
        {
            _dirtyVsync = !_dirtyVsync;

            // Purely visual so we arent waiting for async callback to update the button
            vSyncTick.gameObject.SetActive(_dirtyVsync);
            confirmButton.SetActive(true);
        }

        void OnGammaChanged(float value) 
        {
            if(PlatformManager.Instance) 
            {
                // Slider values are divided by 100, so a slider value of 80 stores gamma 0.8 at
                // once, before any confirm.
                PlatformManager.Instance.GameSettings.gamma.Value = value / 100f;
            }

            if(_displayInstance) 
            {
                _displayInstance.geometryCamera.GetComponent<GammaCorrection>().gamma = value / 100f;
            }

            confirmButton.SetActive(true);
        }

        public void OnResolutionChanged(int resIdx) 
        {
            _dirtyResolution = GetResDropdownValue(resIdx);
            confirmButton.SetActive(true);
        }

        public override void OnBackPressed() 
        {
            base.OnBackPressed();

            // Discards unconfirmed gamma; pending resolution, fullscreen and vsync are simply
            // never written.
            PlatformManager.Instance.GameSettings.gamma.Value = _nonDirtyGamma;
        }
        #endregion

        #region Public
        void _Apply()
        {
            // Updating _nonDirtyGamma makes this gamma the one a later back press restores.
            _nonDirtyGamma = PlatformManager.Instance.GameSettings.gamma.Value = gammaSlider.value / 100f;
            PlatformManager.Instance.GameSettings.vSync.Value = _dirtyVsync;
            PlatformManager.Instance.GameSettings.fullScreen.Value = _dirtyFullscreen;
            PlatformManager.Instance.GameSettings.resolution.Value = _dirtyResolution;
            confirmButton.SetActive(false);
        }

        public void OnApply() {
            _Apply();
        }
        #endregion

        #region Private
        void RefreshVisuals()
        {
            if (PlatformManager.Instance) 
            {
                _nonDirtyGamma = PlatformManager.Instance.GameSettings.gamma.Value;
                // The inverse of OnGammaChanged: stored gamma 0.8 shows as 80 on the slider.
                if(gammaSlider != null) gammaSlider.value = _nonDirtyGamma * 100f;
                
                _dirtyResolution = PlatformManager.Instance.GameSettings.resolution.Value;
                if(resDropdown != null) SetResDropdownValue(_dirtyResolution);
            }

            _dirtyFullscreen = PlatformManager.Instance.GameSettings.fullScreen.Value;
            if (fullscreenTick != null) fullscreenTick.gameObject.SetActive(_dirtyFullscreen);
            _dirtyVsync = PlatformManager.Instance.GameSettings.vSync.Value;
            if (vSyncTick != null) vSyncTick.gameObject.SetActive(_dirtyVsync);
        }
        
        void _RepopulateResolutions() 
        {
            _ddResolutions = new Dictionary<Resolution, int>();

            List<Dropdown.OptionData> resolutions = new List<Dropdown.OptionData>();
            int idx = 0;
            Resolution compare = new Resolution();
            // Walks Screen.resolutions from the end and keeps one only when its pixel area differs
            // from the last kept one, so adjacent same-size entries collapse into the one nearest
            // the end. The default compare has area 0, so the first entry visited is kept.
            // Example: 1920x1080@60 then 1920x1080@144 keeps only @144.
            for (int i = Screen.resolutions.Length - 1; i >= 0; --i) 
            {
                if(GetResSize(compare) != GetResSize(Screen.resolutions[i])) {
                    compare = Screen.resolutions[i];
                    // idx counts kept entries, giving each its option position.
                    _ddResolutions.Add(compare, idx++);
                }
            }

            foreach(KeyValuePair<Resolution, int> pair in _ddResolutions) 
            {
                resolutions.Add(new Dropdown.OptionData(GetResAsText(pair.Key), resEntrySprite));
            }

            resDropdown.AddOptions(resolutions);
        }

        void SetResDropdownValue(Resolution res) 
        {
            // Resolution keys include the refresh rate, so a saved value with a different rate
            // selects the entry with the same width and height, or option 0 if there is none.
            if (_ddResolutions.ContainsKey(res))
            {
                resDropdown.value = _ddResolutions[res];
            }
            else
            {
                int matchIdx = -1;
                foreach (KeyValuePair<Resolution, int> pair in _ddResolutions)
                {
                    if (pair.Key.width == res.width && pair.Key.height == res.height)
                    {
                        matchIdx = pair.Value;
                        break;
                    }
                }

                resDropdown.value = matchIdx >= 0 ? matchIdx : 0;
                // The dropdown value setter can raise OnResolutionChanged, which overwrites
                // _dirtyResolution with the listed key; when a same-size match was found, this
                // puts the saved resolution back.
                if (matchIdx >= 0) _dirtyResolution = res;
            }
        }

        /// <summary>
        /// Returns the key with the matching index, else the first key enumerated, or a default
        /// Resolution when the map is empty.
        /// </summary>
        Resolution GetResDropdownValue(int idx) 
        {
            Resolution result = new Resolution();
            bool first = false;
            foreach (KeyValuePair<Resolution, int> pair in _ddResolutions) {
                if(!first) {
                    first = true;
                    result = pair.Key;
                }

                if(idx == pair.Value) {
                    return pair.Key;
                }
            }

            return result;
        }

        string GetResAsText(Resolution res)
        {
            // The label shows only size, for example "1920 x 1080", with no refresh rate.
            return $"{res.width} x {res.height}";
        }

        int GetResSize(Resolution resolution) 
        {
            // Pixel area, for example 1920 x 1080 gives 2073600; used to spot adjacent duplicates.
            return resolution.height * resolution.width;
        }
        #endregion
    }
}
