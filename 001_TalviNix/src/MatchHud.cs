/*
 * Match HUD that shows the match clock, the pre-match countdown sprites and the hero life-pool
 * count. When a match manager exists, Awake subscribes to state changes, countdown and stopwatch
 * ticks, and the life-pool event, and OnDestroy removes the same handlers under the same check.
 * Register and Unregister attach a resource handler to each avatar, and Unregister also detaches
 * the avatar from every widget. When the state becomes PLAY, the countdown image is hidden one
 * real-time second later and the start time is recorded.
 */
using System.Collections;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class MatchHud : GameHUD
    {
        [Header("Status")] public Text statusText;
        public TMP_Text timerText;
        public Image countdownImage;
        public SpriteSet countdownSet;
        public float announcerImageTime = 2f;

        [Header("Announcer")] public AnnouncerImageConfiguration announcerConfig;
        public Image announcerImage;

        /// <summary>
        /// Time.time at the moment the match entered PLAY.
        /// </summary>
        private float _startingTime;

        protected Animator _announcerImgAnimator;
        private Job _announcerImgJob;
        /// <summary>
        /// Latest value received from the life-pool count event.
        /// </summary>
        protected int _heroLifePoolCount;

        protected override void Awake()
        {
            base.Awake();

            if (statusText) statusText.text = "";
            // Placeholder clock until the first stopwatch tick arrives.
            if (timerText) timerText.text = "00:00";

            // Subscriptions happen only with a match manager, and OnDestroy uses the same
            // condition, so each += has a matching -=.
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged += OnMatchStateChanged;
                GameManagers.Match.Timer.OnSecondsTickCountdown += OnTimerSecondsTick;
                GameManagers.Match.Timer.OnSecondsTickStopwatch += OnStopwatchSecondsTick;

                // Subscribe to events
                GameManagers.Events.RegisterCallback(BossVsVikingsMode.c_lifePoolCount, _OnHeroLifepoolCountChanged);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= OnMatchStateChanged;
                GameManagers.Match.Timer.OnSecondsTickCountdown -= OnTimerSecondsTick;
                GameManagers.Match.Timer.OnSecondsTickStopwatch -= OnStopwatchSecondsTick;

                // Clear subscribed events
                GameManagers.Events.UnregisterCallback(BossVsVikingsMode.c_lifePoolCount, _OnHeroLifepoolCountChanged);
            }
        }

        public override void Register(AvatarState avatarState)
        {
            base.Register(avatarState);
            avatarState.OnResourceChanged += OnResourceChanged;
        }

        public override void Unregister(AvatarState avatarState)
        {
            base.Unregister(avatarState);
            avatarState.OnResourceChanged -= OnResourceChanged;
            // The avatar is also removed from every widget, which base.Unregister may not do.
            for (int i = 0; i < widgets.Count; ++i) widgets[i].UnregisterAvatarState(avatarState);
        }

        protected virtual void _OnHeroLifepoolCountChanged(IEventData data)
        {
            // Uses an as-cast, so the event data is expected to be IntEventData.
            _heroLifePoolCount = (data as IntEventData).value;
        }

        protected virtual void OnMatchStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:
                    // The wait uses unscaled time, so the countdown image still goes away when
                    // Time.timeScale is 0.
                    Job.Create(TurnOffStartGameCounter(), true);
                    _startingTime = Time.time;
                    break;
            }
        }

        /// <summary>
        /// Events passed by id are ignored by this HUD.
        /// </summary>
        public override void Play(int eventId)
        {
        }

        /// <summary>
        /// Shows the announcer sprite, fires the animator's "Play" trigger and hides the image
        /// after announcerImageTime seconds. The animator is looked up once and then cached.
        /// </summary>
        private IEnumerator AnnouncerImageRoutine(WidgetAnnouncer.AnnouncerEventData data)
        {
            if (announcerImage != null) announcerImage.enabled = true;
            if (announcerImage != null) announcerImage.sprite = data.sprite;
            if (_announcerImgAnimator == null && announcerImage != null)
                _announcerImgAnimator = announcerImage.GetComponent<Animator>();

            _announcerImgAnimator.SetTrigger("Play");
            yield return new WaitForSeconds(announcerImageTime);
            if (announcerImage != null) announcerImage.enabled = false;
        }

        private IEnumerator TurnOffStartGameCounter()
        {
            yield return new WaitForSecondsRealtime(1f);
            countdownImage.gameObject.SetActive(false);
        }

        private void OnStopwatchSecondsTick(float time)
        {
            // Splits seconds into minutes and seconds, truncating fractions; for example, 125.7
            // gives "02:05".
            timerText.text = string.Format("{0:D2}:{1:D2}", (int) (time / 60f), (int) (time % 60f));
        }

        private void OnTimerSecondsTick(float time)
        {
            // Rounding means a tick of 4.6 shows as 5.
            var seconds = Mathf.RoundToInt(time);

            var curState = GameManagers.Match.GetState();

            switch (curState)
            {
                case MatchManager.State.COUNTDOWN:
                    // Countdown ticks index the sprite set directly, so sprites[1]..[5] are the
                    // numbers and sprites[0] is the image shown at zero with the "Fight" trigger.
                    // Ticks in other states are ignored.
                    if (seconds >= 1 && seconds <= 5)
                    {
                        if(!countdownImage.enabled) countdownImage.enabled = true;
                        countdownImage.sprite = countdownSet.sprites[seconds];
                        var animator = countdownImage.GetComponent<Animator>();
                        if (animator) animator.SetTrigger("Counter");
                    }
                    else if (seconds == 0)
                    {
                        countdownImage.sprite = countdownSet.sprites[0];
                        var animator = countdownImage.GetComponent<Animator>();
                        if (animator) animator.SetTrigger("Fight");
                    }

                    break;
            }
        }
    }

}
