/*
 * Base for gadgets started from the streamer panel. Play registers commands, marks the gadget as
 * playing and spawns the optional widget under the host panel's container. Stop unregisters the
 * commands, clears the flag and destroys the widget. Subclasses hook in by overriding the command
 * methods and _Stop.
 */
using UnityEngine;

namespace TalviNix
{
    public class StreamerGadget : MonoBehaviour
    {
        [Header("UI")]
        public GameObject widgetPrefab;

        protected bool _playing;
        protected StreamerWidget _widget;

        void Awake()
        {
            _playing = false;
        }

        public virtual void Play()
        {
            _RegisterCommands();
            _playing = true;
            if (widgetPrefab)
            {
                GameObject widgetGO = GameObject.Instantiate(widgetPrefab);
                // Needs StreamerHostPanel.Instance whenever a widget prefab is set. Passing false
                // keeps the prefab's local layout instead of its world position.
                widgetGO.transform.SetParent(StreamerHostPanel.Instance.widgetContainer, false);
                _widget = widgetGO.GetComponent<StreamerWidget>();
            }
        }

        public virtual void Stop()
        {
            _Stop();
        }

        public virtual bool IsPlaying()
        {
            return _playing;
        }

        /// <summary>
        /// The hook that both Stop and timed subclasses call. Overrides should call the base
        /// version, so commands are unregistered and the widget is removed.
        /// </summary>
        protected virtual void _Stop()
        {
            _UnregisterCommands();
            _playing = false;
            if (_widget)
            {
                Destroy(_widget.gameObject);
            }
        }

        protected virtual void _RegisterCommands()
        {
        }

        protected virtual void _UnregisterCommands()
        {
        }
    }
}
