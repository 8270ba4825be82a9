/*
 * A streamer widget with a Lifebar that timed gadgets use as a countdown.
 */
using UnityEngine;

namespace TalviNix
{
    public class TimedStreamerWidget : StreamerWidget
    {
        public Lifebar progressBar;
    }
}
