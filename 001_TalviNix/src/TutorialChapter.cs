/*
 * Represents one chapter entry; ChapterSelected raises OnSelected with its stored faction and
 * index, and disabling it clears its SelectTarget selection.
 */
using System;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class TutorialChapter : MonoBehaviour
    {
        public LocalizedText chapterName;

        [HideInInspector] public PlayerFaction faction;
        public int index;

        public Action<PlayerFaction, int> OnSelected;

        SelectTarget _selectTarget;

        void Awake()
        {
            // Null when no SelectTarget is attached; OnDisable checks for that.
            _selectTarget = GetComponent<SelectTarget>();
        }

        public void ChapterSelected()
        {
            if(OnSelected != null)
            {
                OnSelected(faction, index);
            }
        }

        private void OnDisable() 
        {
            if(_selectTarget) {
                _selectTarget.Deselect();
            }   
        }
    }
}
