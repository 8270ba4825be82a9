/*
 * Shows a storage activity box that fades in and then fades out after the given number of unscaled
 * seconds. Each new call restarts the timer, so repeated activity keeps the box visible until the
 * time from the last call runs out.
 */
using System.Collections;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class StorageNotificationBox : FadeMenu<StorageNotificationBox>
    {
        public static void ShowActivity(float time = 2f)
        {
            if (Instance && Instance.IsActive)
			{
				Instance.StopAllCoroutines();
			}
			FadeIn(0);
            if (Instance)
            {
                Instance._TimedHide(time);
            }
        }

        private Coroutine _hideCoroutine;
        private System.Action _onHideHandle;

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
            FadeOut(0);
        }
    }
}
