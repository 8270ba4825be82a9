/*
 * Shows one modifier icon. Setup sets the sprite and background color, resets the scale to zero
 * and starts a coroutine that grows the icon linearly to full size over scaleUpTime. The pulse
 * component is disabled while the icon grows and enabled again afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class ModifierHudIcon : MonoBehaviour
    {
        public Image background;
        public Image icon;

        public SimpleScalePulse pulse;

        public float scaleUpTime = 0.2f;

        private RectTransform _rect;
        public RectTransform Rect
        {
            get
            {
                if (_rect == null)
                {
                    _rect = GetComponent<RectTransform>();
                }
                return _rect;
            }
        }


        public void Setup(ModifierHudIconConfiguration config)
        {
            icon.sprite = config.icon;
            background.color = config.background;
            transform.localScale = Vector3.zero;
            StartCoroutine(ScaleUp());
        }


        /// <summary>
        /// Stopping coroutines on destroy ends any scale-up still running on this icon.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
        }


        private IEnumerator ScaleUp()
        {
            pulse.enabled = false;
            Vector3 initialScale = Vector3.zero;
            Vector3 targetScale = Vector3.one;
            var time = 0f;
            while (time < scaleUpTime)
            {
                var t = time / scaleUpTime;
                transform.localScale = Vector3.Lerp(initialScale, targetScale, t);
                time += Time.deltaTime;
                yield return null;
            }

            // The loop stops before t reaches 1, so full scale is set explicitly. With a
            // scaleUpTime of zero the loop is skipped and the icon appears at once.
            transform.localScale = targetScale;
            pulse.enabled = true;
        }
    }
}
