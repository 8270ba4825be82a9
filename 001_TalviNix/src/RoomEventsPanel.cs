/*
 * Fading panel that stacks one text row per event and fades out timeVisible real seconds after the
 * most recent event. The rows are destroyed when the panel deactivates.
 */
using System.Collections;
using TalviNix.UI;
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class RoomEventsPanel : FadeMenu<RoomEventsPanel>
    {
        public GameObject textPrefab;
        public float timeVisible = 5f;

        private Coroutine _hideCoroutine;
        
        /// <summary>
        /// Stops any pending hide, fades in, adds a localized row formatted with args and restarts
        /// the hide timer. A burst of events therefore keeps the panel up until timeVisible after
        /// the last one.
        /// </summary>
        public static void AddEvent(string eventLocalizedId, params string[] args)
        {
            if (Instance && Instance.IsActive)
            {
                Instance.StopAllCoroutines();
            }
            FadeIn();
            // If Instance is still null after FadeIn, the event is dropped.
            if (Instance == null)
            {
                return;
            }

            LocalizedText textLZInstance =
                Instantiate(Instance.textPrefab, Instance.canvasGroup.transform).GetComponent<LocalizedText>();
            textLZInstance.SetLocalizedIdFormat(eventLocalizedId, args);
            Instance._TimedHide(Instance.timeVisible);
        }
        
        /// <summary>
        /// Same flow as AddEvent, but the row's TMP_Text gets the plain text as given.
        /// </summary>
        public static void AddText(string text)
        {
            if (Instance && Instance.IsActive)
            {
                Instance.StopAllCoroutines();
            }
            FadeIn();
            if (Instance == null)
            {
                return;
            }

            TMP_Text textInstance =
                Instantiate(Instance.textPrefab, Instance.canvasGroup.transform).GetComponent<TMP_Text>();
            textInstance.text = text;
            Instance._TimedHide(Instance.timeVisible);
        }

        /// <summary>
        /// Only one hide timer runs, because a new call cancels the old one. For example, events at
        /// 0 s and 3 s with timeVisible 5 fade out at 8 s.
        /// </summary>
        private void _TimedHide(float t)
        {
            if (_hideCoroutine != null)
            {
                StopCoroutine(_hideCoroutine);
            }

            _hideCoroutine = StartCoroutine(_Hide(t));
        }

        private IEnumerator _Hide(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            _hideCoroutine = null;
            FadeOut();
        }

        /// <summary>
        /// Destroys every object under the canvas group that carries a TMP_Text, so the next
        /// fade-in starts empty.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            TMP_Text[] tmpTexts = canvasGroup.GetComponentsInChildren<TMP_Text>();
            for (int i = tmpTexts.Length - 1; i >= 0; i--)
            {
                Destroy(tmpTexts[i].gameObject);
            }
        }
    }
}
