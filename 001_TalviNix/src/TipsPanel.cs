/*
 * Keeps an open panel of tip entries, grouped under shared localized titles. The static calls
 * route to the single instance, where _CreateTip builds an entry from the image or text-only
 * prefab, records it in _activeTips and, when a callback is given, in _registeredPromptActions.
 * _titleChildCount tracks how many entries each title has, so _ClearTip destroys a title only with
 * its last entry and closes the panel once no tips remain.
 */
using System;
using System.Collections.Generic;
using Rewired;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class TipsPanel : FadeMenu<TipsPanel>
    {
        [Serializable]
        public class TipParameters : MenuParameters 
        {
            public string localizedTitle;
            public Sprite image;
            public string localizedText;
            [HideInInspector] public bool promptFunctionality;
        }
        
        [Header("References")]
        public RectTransform contentParent;
        [Space]
        public LocalizedText titlePrefab;
        public TipsEntry imageAndTextEntryPrefab;
        public TipsEntry textOnlyEntryPrefab;

        [Header("Prompt functionality")]
        public string playerPromptAction = "VikingInteract3RDP";
        public string playerPromptActionAlt = "VikingInteract";

        /// <summary>
        /// Entries keyed by the parameters object given to AddTip; removing, checkmarking and
        /// IsShowing all look up that same key.
        /// </summary>
        Dictionary<TipParameters, TipsEntry> _activeTips = new Dictionary<TipParameters, TipsEntry>();
        /// <summary>
        /// Title objects and the count of live entries under each title id; the two are removed
        /// together when a count reaches zero.
        /// </summary>
        Dictionary<string, LocalizedText> _titles = new Dictionary<string, LocalizedText>();
        Dictionary<string, int> _titleChildCount = new Dictionary<string, int>();

        /// <summary>
        /// Callbacks for tips added with an onInteract action; an entry leaves this map when its
        /// tip is cleared.
        /// </summary>
        Dictionary<TipParameters, Action> _registeredPromptActions = new Dictionary<TipParameters, Action>();

        #region Base
        protected override void Awake()
        {
            base.Awake();
            imageAndTextEntryPrefab.gameObject.SetActive(false);
            textOnlyEntryPrefab.gameObject.SetActive(false);
            titlePrefab.gameObject.SetActive(false);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // A press runs only one callback, the first the dictionary enumerates. Breaking right
            // after Invoke also ends the loop before a callback that removes its tip could change
            // the dictionary mid-enumeration.
            if (_registeredPromptActions.Count > 0 && ReInput.players.GetPlayer(0).GetButtonDown(playerPromptAction)) {
                foreach (KeyValuePair<TipParameters, Action> pair in _registeredPromptActions) {
                    pair.Value.Invoke();
                    break;
                }
            }
        }
        #endregion

        #region Static
        /// <summary>
        /// Returns false whenever the panel has no instance, so callers can ask before it was ever
        /// opened.
        /// </summary>
        public static bool IsShowing( TipParameters tipParameters)
        {
            if (Instance == null) return false;            
            return Instance._activeTips.ContainsKey(tipParameters);
        }
                
        /// <summary>
        /// Opens the panel first when there is no instance, then creates the tip; a null or already
        /// shown parameters object is ignored by _CreateTip.
        /// </summary>
        public static void AddTip(TipParameters tipParameters, Action onInteract = null)
        {
            if (Instance == null) {
                FadeMenu<TipsPanel>.Show();
            }
            
            Instance._CreateTip(tipParameters, onInteract);
        }

        public static void RemoveTip(TipParameters tipParameters)
        {
            if (Instance == null)
            {   
                return;
            }

            Instance._ClearTip(tipParameters);
        }

        /// <summary>
        /// Like the other static entry points, does nothing when the panel is not open.
        /// </summary>
        public static void EnableCheckmark(TipParameters tipParameters, bool enableCheckmark) 
        {
            if (Instance == null) return;
            TipsPanel.Instance._TipCheckmarkControl(tipParameters, enableCheckmark);
        }
        #endregion

        #region Private
        void _TipCheckmarkControl(TipParameters parameters, bool enableCheckmark)
        {
            if (parameters == null) { return; } 
            if (!_activeTips.ContainsKey(parameters)) { return; } 

            _activeTips[parameters].SetCheckmark(enableCheckmark);
        }

        void _CreateTip(TipParameters parameters, Action onPromp) 
        {
            if (parameters == null)  { return; } 
            if (_activeTips.ContainsKey(parameters)) { return; } 

            TipsEntry instance = null;

            // The image prefab is chosen only when a sprite is set. Both branches put the entry
            // first, record it and activate it before Setup, so its open animation can play.
            if (parameters.image)
            {
                instance = Instantiate(imageAndTextEntryPrefab, contentParent);
                instance.transform.SetAsFirstSibling();
                _activeTips.Add(parameters, instance);                
                instance.gameObject.SetActive(true);
                instance.Setup(parameters.localizedText, parameters.image);
            }
            else
            {
                instance = Instantiate(textOnlyEntryPrefab, contentParent);
                instance.transform.SetAsFirstSibling();
                _activeTips.Add(parameters, instance);
                instance.gameObject.SetActive(true);
                instance.Setup(parameters.localizedText);
            }

            // A callback shows the entry's prompt and makes it eligible for the prompt press in
            // OnUpdate.
            if(onPromp != null) {
                _registeredPromptActions.Add(parameters, onPromp);
                instance.SetPrompt(true);
            } else {
                instance.SetPrompt(false);
            }

            // Untitled tips stay at the top of the list.
            if(string.IsNullOrEmpty(parameters.localizedTitle))
            {
                instance.transform.SetAsFirstSibling();
                return;
            }

            LocalizedText title;

            int titleIdx;

            if(_titles.TryGetValue(parameters.localizedTitle, out title))
            {
                // The index is read while the new entry still sits first, so it is taken from the
                // title's position before the entry moves.
                titleIdx = title.transform.GetSiblingIndex() + 1;
                instance.transform.SetSiblingIndex(titleIdx);
                _titleChildCount[parameters.localizedTitle]++;
            }
            else
            {
                // A new title is appended under contentParent, the entry is moved to the index
                // after it, and the count starts at one.
                title = Instantiate(titlePrefab, contentParent);
                title.SetLocalizedId(parameters.localizedTitle);
                title.gameObject.SetActive(true);
                titleIdx = title.transform.GetSiblingIndex() + 1;
                instance.transform.SetSiblingIndex(titleIdx);

                _titles[parameters.localizedTitle] = title;
                _titleChildCount[parameters.localizedTitle] = 1;
            }
        }

        void _ClearTip(TipParameters parameters)
        {
            TipsEntry ins;

            if (_activeTips.TryGetValue(parameters, out ins))
            {
                if(_registeredPromptActions.ContainsKey(parameters)) {
                    _registeredPromptActions.Remove(parameters);
                }

                _activeTips.Remove(parameters);
                Destroy(ins.gameObject);

                // Only titled tips touch the counts; a title and its count go once the count drops
                // to zero.
                if (!string.IsNullOrEmpty(parameters.localizedTitle) && _titles.ContainsKey(parameters.localizedTitle))
                {   
                    _titleChildCount[parameters.localizedTitle]--;

                    if (_titleChildCount[parameters.localizedTitle] <= 0)
                    {
                        Destroy(_titles[parameters.localizedTitle].gameObject);
                        _titles.Remove(parameters.localizedTitle);
                        _titleChildCount.Remove(parameters.localizedTitle);
                    }
                }

                if (_activeTips.Count == 0) {
                    Close();
                }
            }
        }
        #endregion
    }
} 
