/*
 * Pauses the game while listing tutorial chapters per faction, and starts the one chosen. Awake
 * gathers the TutorialFaction components of the current match mode. Show opens the menu expanded
 * or collapsed; when expanded, ExpandChapters rebuilds one TutorialChapter entry per tutorial
 * sequence under its faction's list. A chosen entry calls _PlayChapter, which sets that faction's
 * sequence chain to the index, plays it and hides the menu.
 */
using System;
using System.Collections.Generic;
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class TutorialChaptersMenu : SimpleMenu<TutorialChaptersMenu>
    {
        [Serializable]
        public class FactionChapters
        {
            public PlayerFaction faction;
            public VerticalLayoutGroup list;
        }

        public GameObject chapterPrefab;
        public FactionChapters[] chapters;

        public GameObject expandedGroup;
        public GameObject collapsedGroup;

        /// <summary>
        /// Filled once in Awake from the match mode object; ExpandChapters and _PlayChapter both
        /// look factions up here.
        /// </summary>
        List<TutorialFaction> _modeFactions = new List<TutorialFaction>();
        bool _expanded;

        #region Unity
        protected override void Awake()
        {
            base.Awake();

            GameManagers.Match.Mode.GetComponents(_modeFactions);

            if (expandedGroup)
            {
                // Both groups start hidden; Show turns on the one it needs.
                expandedGroup.SetActive(false);
            }

            if (collapsedGroup) 
            {
                collapsedGroup.SetActive(false);
            }
        }
        #endregion

        #region Static 
        public static void Show(bool expanded = true) 
        {
            Open();
            // Remembered so OnExit knows whether to step back or leave for the main menu state.
            Instance._expanded = expanded;
            if (expanded) {
                Instance.expandedGroup.SetActive(true);
                Instance.ExpandChapters();
            } else {
                Instance.collapsedGroup.SetActive(true);
            }
            Instance._RefreshSelectables();
            Instance._RefreshLastSelection();
        }
        #endregion

        #region Public
        /// <summary>
        /// Clears previously listed entries, then lists the chapters again.
        /// </summary>
        public void ExpandChapters()
        {
            foreach (FactionChapters fc in chapters)
            {
                if (fc.list == null) continue;
                // Only children carrying TutorialChapter are removed. Destroy takes effect later
                // in the frame, so each old entry is also deactivated at once.
                for (int k = fc.list.transform.childCount - 1; k >= 0; --k)
                {
                    GameObject old = fc.list.transform.GetChild(k).gameObject;
                    if (old.GetComponent<TutorialChapter>())
                    {
                        old.SetActive(false);
                        Destroy(old);
                    }
                }
            }
            for (int i = 0; i < _modeFactions.Count; ++i)
            {
                TutorialFaction modeFaction = _modeFactions[i];
                // Factions with no matching FactionChapters entry are skipped and get no chapters.
                FactionChapters chaptersInFaction = Array.Find(chapters, (f) => f.faction == modeFaction.faction);

                if (chaptersInFaction != null)
                {
                    for(int j = 0; j < modeFaction.sequenceChain.sequencePrefabs.Length; ++j)
                    {
                        GameObject chapterPrefab = modeFaction.sequenceChain.sequencePrefabs[j];
                        TutorialSequence sequence = chapterPrefab.GetComponent<TutorialSequence>();
                        // Prefabs without a TutorialSequence get no entry, but j still counts
                        // them, so an entry's index is its prefab's position, the value
                        // _PlayChapter gives PlayIndex. With prefabs [A, X, B] and X lacking a
                        // sequence, B's entry gets index 2.
                        if (sequence)
                        {
                            GameObject chapter = Instantiate(this.chapterPrefab);
                            TutorialChapter tc = chapter.GetComponent<TutorialChapter>();
                            tc.chapterName.SetLocalizedId(sequence.titleId);
                            tc.faction = modeFaction.faction;
                            tc.index = j;
                            tc.OnSelected += _PlayChapter;
                            // worldPositionStays false keeps the prefab's local layout values
                            // under the list.
                            chapter.transform.SetParent(chaptersInFaction.list.transform, false);
                        }
                    }
                }
            }
        }
        #endregion

        #region Private
        void _PlayChapter(PlayerFaction faction, int index) 
        {
            TutorialFaction found = _modeFactions.Find((f) => f.faction == faction);
            if(found)
            {
                found.sequenceChain.PlayIndex = index;
                found.sequenceChain.Play();
                Hide();
            }
        }
        #endregion

        #region Overrides
        public override void OnActivate()
        {
            base.OnActivate();
            // Paused while the menu is active and unpaused again in OnDeactivate.
            GameStateManager.Instance.IsPaused = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            GameStateManager.Instance.IsPaused = false;
        }
        #endregion

        #region UI Events
        public void OnVikingTutorial() 
        {
            _PlayChapter(PlayerFaction.HERO, 0);
        }

        public void OnBossTutorial()
        {
            _PlayChapter(PlayerFaction.BOSS, 0);
        }

        public void OnExit()
        {
            // Expanded mode steps back to the previous menu; collapsed mode leaves for the main
            // menu state.
            if (_expanded)
            {
                OnBackPressed();
            }
            else
            {
                GameState<GameStateMenu>.Activate();
            }
        }
        #endregion
    }
}
