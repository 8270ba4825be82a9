/*
 * A following tooltip whose fill image counts down a deploy time. The group's alpha is set from
 * the fill: partly transparent when the fill is empty, opaque while it fills, and hidden once it
 * is full.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class UIDeployableTooltip : UIFollowingTooltip
    {
        public Image fillImage;
        public CanvasGroup cvsGroup;

        public float transparentAlpha = 0.4f;

        private float _time;
        private float _maxTime = 1f;

        /// <summary>
        /// max must be above zero, since Update divides by it.
        /// </summary>
        public void SetItemDeployTime(float max, float current)
        {
            _time = current;
            _maxTime = max;
        }

        private void OnDisable()
        {
            // After a disable the fill reads as full, so the tooltip stays hidden until
            // SetItemDeployTime is called again.
            _time = 0f;
        }

        private void Update()
        {
            // Example: with max 2 and current 2 the fill is 0 and alpha is 0.4. One second later
            // the fill is 0.5 and alpha is 1. Once _time reaches 0 or below, the fill is 1, since
            // Image clamps fillAmount to 0..1, and the group is hidden.
            fillImage.fillAmount = 1 - (_time / _maxTime);
            _time -= Time.deltaTime;

            if (fillImage.fillAmount == 0f)
            {
                cvsGroup.alpha = transparentAlpha;
            }
            else if (fillImage.fillAmount == 1f)
            {
                cvsGroup.alpha = 0;
            }
            else
            {
                cvsGroup.alpha = 1;
            }
        }
    }
}
