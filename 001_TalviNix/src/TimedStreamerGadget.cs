/*
 * A streamer gadget that stops itself after duration seconds. Play starts a per-frame timer that
 * drains the widget's progress bar from full to empty when the widget is a TimedStreamerWidget.
 * The timer calls _Stop once the elapsed time reaches duration.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class TimedStreamerGadget : StreamerGadget
    {
        public float duration;

        private TimedStreamerWidget _timedWidget;

        public override void Play()
        {
            base.Play();

            if (_widget != null)
            {
                _timedWidget = _widget as TimedStreamerWidget;
            }
            StartCoroutine(_Timer());
        }

        IEnumerator _Timer()
        {
            float startTime = Time.time;
            bool finished = false;
            do
            {
                // For example, with duration 10 and 2.5 s elapsed, progress is 0.25 and the bar
                // shows 0.75.
                float progress = (Time.time - startTime) / duration;
                finished = progress >= 1.0f;
                if (_timedWidget)
                {
                    _timedWidget.progressBar.UpdateLevel(1.0f - Mathf.Clamp01(progress));
                }
                yield return null;
            } while (!finished);

            // Calls _Stop directly rather than Stop, so subclass overrides of _Stop still run.
            _Stop();
        }
    }
}
