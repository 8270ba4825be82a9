/*
 * One row of a feed. Setup writes both names, their colors and the icon, optionally an extra
 * number, plays the tween if its object is active and starts a fade-out job. The job drives the
 * canvas alpha along fadeOutCurve until the curve's last key, then destroys the row if
 * selfDestruct is set. OnDestroy kills the job so it stops touching a destroyed row.
 */
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
namespace TalviNix.UI
{
    public class KillFeedEntry : MonoBehaviour
    {
        [Header("References")]
        public TMP_Text playerName;
        public TMP_Text killerName;
        public TMP_Text extraNumber;
        public Image killSprite;
        public TweenAnimator        animator;

        [Header("Parameters")]
        public AnimationCurve       fadeOutCurve;
        public CanvasGroup  cvsGroup;

        public int          maxNameSize;
        public bool         selfDestruct = true;

        private Job _job;

        public void Setup(string killerName, Color killerColor,
            Sprite killSprite, Color spriteColor, 
            string playerName, Color playerColor, int extraNumber = 0)
        {
            this.killerName.text = killerName;
            this.playerName.text = playerName;
            this.playerName.color = playerColor;
            this.killerName.color = killerColor;
            this.killSprite.sprite = killSprite;
            this.killSprite.color = spriteColor;
            
            // Zero means no extra number, so the label keeps its prefab text; the label itself may
            // also be absent.
            if(extraNumber != 0 && this.extraNumber)
            {
                this.extraNumber.text = extraNumber.ToString();
            }

            if(animator.gameObject.activeInHierarchy)
            {
                animator.Play();
            }

            _job = Job.Create(_FadeOutRoutine());
        }

        private void OnDestroy()
        {
            if (_job != null)
                _job.Kill();
        }

        IEnumerator _FadeOutRoutine()
        {
            var t = 0f;

            // The last key's time is the fade length; for example, keys ending at 1.5 keep the row
            // fading for about 1.5 seconds of scaled time.
            var maxTime = fadeOutCurve[fadeOutCurve.length - 1].time;
            
            while (t < maxTime)
            {
                t += Time.deltaTime;

                cvsGroup.alpha = fadeOutCurve.Evaluate(t);

                yield return null;
            }

            if (selfDestruct)
                Destroy(gameObject);
        }
    }
}
