/*
 * Briefly shows the banner for one faction. Show fades the menu in, shows only the matching panel
 * and sprite, and schedules a fade-out after time seconds.
 */
using System;
using System.Collections;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix 
{
    public class TutorialFactionMenu : FadeMenu<TutorialFactionMenu> 
    {
        [Serializable]
        public class FactionSprite
        {
            public PlayerFaction faction;
            public Sprite sprite;
            public GameObject panel;
        }

        public FactionSprite[] factions;
        public float time = 2f;

        public Image image;

        Coroutine _hideCoroutine;
        
        #region Unity
        protected override void Awake() {
            base.Awake();

            for(int i = 0; i < factions.Length; ++i) 
            {
                factions[i].panel.SetActive(false);
            }
        }
        #endregion

        #region Public
        public static void Show(PlayerFaction faction) 
        {
            // Re-showing while visible cancels the pending fade-out.
            if(Instance && Instance.IsActive) {
                Instance.StopAllCoroutines();
            }
            
            FadeIn();

            FactionSprite found = Array.Find(Instance.factions, (f) => f.faction == faction);

            // Panels activated by earlier calls are turned off here, so only one stays visible.
            for(int i = 0; i < Instance.factions.Length; ++i)
            {
                Instance.factions[i].panel.SetActive(false);
            }

            // An unknown faction leaves every panel hidden, but the menu still fades in and out.
            if(found != null)
            {
                Instance.image.sprite = found.sprite;
                found.panel.SetActive(true);
            }

            Instance._TimedHide(Instance.time);
        }
        #endregion 

        #region Private
        void _TimedHide(float t) 
        {
            // Restarting the timer lets the last Show decide the hide time: with time 2, calls at
            // 0s and 1.5s hide at 3.5s.
            if(_hideCoroutine != null) {
                StopCoroutine(_hideCoroutine);
            }

            _hideCoroutine = StartCoroutine(_Hide(t));
        }

        IEnumerator _Hide(float time)
        {
            // A realtime wait, so the hide still happens while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(time);
            _hideCoroutine = null;
            FadeOut();
        }
        #endregion
    }
}
