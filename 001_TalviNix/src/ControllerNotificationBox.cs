/*
 * Shows a timed toast when a player's controller connects or disconnects. The static Show fades
 * the box in, fills the portrait and background colour from that player's room entry, and toggles
 * the connect and disconnect icons. _TimedHide then fades it out after the given unscaled time. A
 * new call restarts the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TalviNix.UI;

namespace TalviNix
{
    public class ControllerNotificationBox : FadeMenu<ControllerNotificationBox>
    {
        public Image portrait;
        public Image background;
        public GameObject disconnect;
        public GameObject connect;
        
        Coroutine _hideCoroutine;

        public static void Show(int playerId, bool disconnected, float time)
        {
            if (GameManagers.Room == null)
            {
                return;
            }

            // Stops the running hide, so an earlier toast's timer cannot fade out this one.
            if (Instance && Instance.IsActive)
            {
                Instance.StopAllCoroutines();
            }

            FadeMenu<ControllerNotificationBox>.FadeIn();

            var lp = GameManagers.Room.FindLocalPlayer(d => d.Description.localId == playerId);
            // If no local player has that id, the portrait and colour from the last toast remain.
            if (lp != null)
            {
                var pc = GameManagers.Characters.GetPlayerCharacter(lp);
                if (pc != null)
                {
                    Instance.portrait.sprite = pc.Parameters.portrait;
                }
                Instance.background.color = lp.Description.color;
            }

            Instance.disconnect.SetActive(disconnected);
            Instance.connect.SetActive(!disconnected);

            Instance._TimedHide(time);
        }

        private void _TimedHide(float t)
        {
            // Only one hide timer runs at a time; a new one replaces the old.
            if(_hideCoroutine != null)
            {
                StopCoroutine(_hideCoroutine);
            }
            _hideCoroutine = StartCoroutine(_Hide(t));
        }

        private IEnumerator _Hide(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            // Cleared before fading out, so _TimedHide does not stop a coroutine that has already
            // finished.
            _hideCoroutine = null;
            FadeMenu<ControllerNotificationBox>.FadeOut();
        }
    }
}
