/*
 * Tracks a countdown and a stopwatch in whole seconds and publishes their changes as events.
 * Update advances the fractional running times each frame and rounds them, the countdown up and
 * the stopwatch down. When a whole-second value changes, it triggers an id on the relay channel
 * set up in Start. _OnTimerEvent listens on that channel, copies the value back and raises the
 * matching C# event. Start must run before any method that triggers an event, because the channel
 * is only assigned there.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     This is a component which can be used to keep track of time in the game
    /// </summary>
    public class GameTimer : MonoBehaviour
    {
        public enum Warning
        {
            ALL_READY,
            NEW_PLAYER
        }

        /// <summary>
        /// _timeCd holds the rounded-up seconds shown to listeners, while _runningTimeCd is the
        /// fractional time being decremented.
        /// </summary>
        private float _countdownDuration = 0f;
        private bool _runningCd = false;
        private float _timeCd = 0f;
        private float _runningTimeCd = 0f;

        /// <summary>
        /// These are the stopwatch counterparts: _timeSw is the floored second count and
        /// _runningTimeSw is the fractional elapsed time.
        /// </summary>
        private bool _runningSw = false;
        private float _timeSw = 0f;
        private float _runningTimeSw = 0f;

        private int _warningId = 0;


        public event System.Action<float> OnSecondsTickCountdown;
        public event System.Action OnTimerStopCountdown;

        public event System.Action<float> OnSecondsTickStopwatch;
        public event System.Action OnTimerPauseStopwatch;
        public event System.Action OnTimerResetStopwatch;

        public event System.Action<Warning> OnTimeWarning;


        /// <summary>
        /// These are the event ids sent over the channel and matched by the switch in
        /// _OnTimerEvent; any other id falls through to the default case and is ignored.
        /// </summary>
        public const int e_updateSecondsCd  = 1;
        public const int e_updateSecondsSw  = 2;

        public const int e_stopTimerCd = 3;

        public const int e_pauseTimerSw = 4;
        public const int e_resetTimerSw = 5;

        public const int e_warning = 6;


        // -- Private variables
        private IEventsRelayChannel _timerEventsChannel;
        /// <summary>
        /// A single payload is reused by every SendTimeWarning call, which overwrites its value
        /// before each trigger.
        /// </summary>
        private IntEventData _intEvData;


        // -- Properties
        public bool CountdownRunning
        {
            get { return (_runningCd); }
        }

        public bool StopwatchRunning
        {
            get { return (_runningSw); }
        }

        public Warning LastWarningId
        {
            get { return ( (Warning) _warningId); }
        }

        public float CountdownDuration
        {
            get { return (_countdownDuration); }
        }




        private void Awake()
        {
            // Create events only once for all prefabs instances
            _intEvData  = new IntEventData(0);

            _runningCd = false;

        }

        private void Start()
        {
            IEventsRelay eventsRelay = GetComponent<IEventsRelay>();
            // Every trigger in this class goes through this channel, and _OnTimerEvent is its only
            // listener added here, so the public events are raised from the channel rather than
            // directly.
            _timerEventsChannel = eventsRelay.AddChannel(2);
            _timerEventsChannel.AddListener(_OnTimerEvent);
        }

        protected void _OnTimerEvent(int eventId, IEventData data)
        {
            switch (eventId)
            {
                case e_updateSecondsCd:
                    {
                        // The payload is cast with as, so this id must carry FloatEventData and
                        // the warning id must carry IntEventData.
                        _timeCd = (data as FloatEventData).value;

                        OnSecondsTickCountdown?.Invoke(_timeCd);
                        break;
                    }

                case e_updateSecondsSw:
                    {
                        _timeSw = (data as FloatEventData).value;

                        OnSecondsTickStopwatch?.Invoke(_timeSw);
                        break;
                    }

                case e_stopTimerCd:
                    {
                        OnTimerStopCountdown?.Invoke();
                        break;
                    }

                case e_pauseTimerSw:
                    {
                        OnTimerPauseStopwatch?.Invoke();
                        break;
                    }

                case e_resetTimerSw:
                    {
                        OnTimerResetStopwatch?.Invoke();
                        break;
                    }

                case e_warning:
                    {
                        _warningId = (data as IntEventData).value;

                        OnTimeWarning?.Invoke((Warning)_warningId);
                        break;
                    }

                default:
                    break;
            }
        }


        private void Update()
        {
            // -- Update countdown time
            if (_runningCd)
            {
                // Both values are equal right after RunCountdown, so the starting second is
                // announced before the first decrement.
                if (_runningTimeCd == _timeCd)
                {
                    _timerEventsChannel.TriggerEvent(e_updateSecondsCd, new FloatEventData(_timeCd));
                }

                _runningTimeCd -= Time.deltaTime;

                // With a duration of 3, the running time is 2.6 after 0.4 s, which still rounds up
                // to 3 and fires nothing. At 1.1 s it is 1.9, which rounds to 2 and fires a tick.
                _ComputeCountdownTime();

                // A ceiling of a small negative value such as -0.3 is -0, which compares equal to
                // 0. The countdown then stops without triggering e_stopTimerCd.
                if (_timeCd == 0f)
                {
                    _runningCd = false;
                }
            }


            // -- Update stopwatch time
            if (_runningSw)
            {
                // This is also true after ResetStopwatch sets both values to 0, so second 0 is
                // announced on the next running frame.
                if (_timeSw == _runningTimeSw)
                {
                    _timerEventsChannel.TriggerEvent(e_updateSecondsSw, new FloatEventData(_timeSw));
                }

                _runningTimeSw += Time.deltaTime;

                _ComputeStopwatchTime();
            }

        }



        // -- COUNTDOWN
        public void SetCountdownTime(float newTime)
        {
            // When the countdown is not running, the rounded value and its tick only update in
            // Update after StartCountdown.
            _runningTimeCd = newTime;
            if ( _runningCd)
            {
                _ComputeCountdownTime();
            }
        }

        public void SetStopwatchTime(float time)
        {
            _runningTimeSw = time;
            if ( _runningSw)
            {
                _ComputeStopwatchTime();
            }
        }


        public void RunCountdown( float duration)
        {
            _countdownDuration = duration;
            _timeCd = duration;;
            _runningCd = true;
            _runningTimeCd = _timeCd;
        }

        /// <summary>
        /// Resumes from the current running time without resetting it to the duration.
        /// </summary>
        public void StartCountdown()
        {
            _runningCd = true;
        }

        public void StartStopwatch()
        {
            _runningSw = true;
        }

        public void PauseStopwatch()
        {
            _runningSw = false;
            _timerEventsChannel.TriggerEvent(e_pauseTimerSw);
        }

        /// <summary>
        /// The running flag is left as it is, so a running stopwatch keeps counting from 0.
        /// </summary>
        public void ResetStopwatch()
        {
            _timeSw = 0f;
            _runningTimeSw = _timeSw;

            _timerEventsChannel.TriggerEvent(e_resetTimerSw);
        }

        public void StopCountdown()
        {
            _runningCd = false;

            _timerEventsChannel.TriggerEvent(e_stopTimerCd);
        }


        /// <summary>
        /// Returns the rounded-up whole seconds, not the fractional remaining time.
        /// </summary>
        public float GetCountdownTime()
        {
            return (_timeCd);
        }

        public float GetStopwatchTime()
        {
            return (_timeSw);
        }

        public void SendTimeWarning( Warning warningId)
        {
            _intEvData.value = (int) warningId;
            _timerEventsChannel.TriggerEvent(e_warning, _intEvData);
        }

        private void _ComputeCountdownTime()
        {
            float newTimeCountdown = Mathf.Ceil( _runningTimeCd);

            if (newTimeCountdown != _timeCd)
            {
                _timeCd = newTimeCountdown;

                _timerEventsChannel.TriggerEvent(e_updateSecondsCd, new FloatEventData(_timeCd));
            }
        }

        private void _ComputeStopwatchTime()
        {
            // Rounding down counts a second only once it has fully passed, so 1.99 s still reads
            // 1.
            float newTimeStopwatch = Mathf.Floor( _runningTimeSw);

            if (newTimeStopwatch != _timeSw)
            {
                _timeSw = newTimeStopwatch;

                _timerEventsChannel.TriggerEvent(e_updateSecondsSw, new FloatEventData(_timeSw));
            }
        }
    }
}
