/*
 * Shows two kinds of HUD announcements. Match events that arrive as integer event data on
 * "AnnEvents" are matched against announcerConfig and shown as a timed, animated image. The match
 * timer's countdown ticks drive a number sprite sequence that ends in a fight trigger, and the
 * countdown image is hidden a second after the match reaches PLAY. Initialize subscribes to these
 * sources, and OnDestroy unsubscribes from them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using TalviNix.LevelUp;

namespace TalviNix.UI
{
    public class WidgetAnnouncer : HUDWidget
    {
        [System.Serializable]
        public class AnnouncerEventData
        {
            public GameEventsAnnouncer.AnnouncerEvent type;
            public Sprite sprite;
        }

        [Header("Events Announcer")]
        public AnnouncerImageConfiguration announcerConfig;
        public Image announcerImage;
        public float announcerImageTime = 2;
        public Animator announcerAnimator;

        [Header("Countdown Announcer")]
        public Image countdownImage;
        public SpriteSet countdownSet;
        public Animator countdownAnimator;

        private Job _announcerImgJob;

        public override void Initialize()
        {
            base.Initialize();

            // The serialized animator fields are overwritten with whatever Animator sits on each
            // image. A missing one turns off that half of the widget below.
            countdownAnimator = countdownImage.GetComponent<Animator>();
            announcerAnimator = announcerImage.GetComponent<Animator>();

            // The event callback depends on the announcer animator and the timer hooks on the
            // countdown animator.
            if (announcerAnimator)
            {
                GameManagers.Events.RegisterCallback("AnnEvents", _OnAnnouncerEvent);
            }

            if (countdownAnimator)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown += OnTimerSecondsTick;
                GameManagers.Match.OnStateChanged += OnMatchStateChanged;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The managers may already be gone during teardown, hence the null checks.
            if (GameManagers.Events != null)
                GameManagers.Events.UnregisterCallback("AnnEvents", _OnAnnouncerEvent);

            if (GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown -= OnTimerSecondsTick;
                GameManagers.Match.OnStateChanged -= OnMatchStateChanged;
            }
        }

        void OnMatchStateChanged(MatchManager.State state)
        {
            if (state == MatchManager.State.PLAY)
            {
                Job.Create(TurnOffStartGameCounter());
            }
        }

        void _OnAnnouncerEvent(IEventData eventData)
        {
            var intEvent = eventData as IntEventData;
            if (intEvent == null)
                return;

            // The integer payload is read as an announcer event type.
            var eventType = (GameEventsAnnouncer.AnnouncerEvent)intEvent.value;

            for (int i = 0; i < announcerConfig.data.Count; ++i)
            {
                var annEvent = announcerConfig.data[i];

                if (annEvent.type != eventType)
                    continue;

                // Killing the previous job lets a new event replace the image at once. If several
                // config entries match, the last one started wins.
                if (_announcerImgJob != null)
                    _announcerImgJob.Kill();

                _announcerImgJob = Job.Create(AnnouncerImageRoutine(annEvent));
            }
        }

        private void OnTimerSecondsTick(float time)
        {
            // Timer seconds are rounded; for example, 4.6 shows the sprite at index 5.
            var cTime = Mathf.RoundToInt(time);

            var state = GameManagers.Match.GetState();

            if (state == MatchManager.State.COUNTDOWN)
            {
                // Sprites 1 to 5 are the countdown numbers, so countdownSet needs at least six
                // sprites; index 0 is the final fight sprite.
                if ((1 <= cTime && cTime <= 5))
                {
                    countdownImage.sprite = countdownSet.sprites[cTime];

                    if (!countdownImage.enabled)
                        countdownImage.enabled = true;

                    if (countdownAnimator)
                    {
                        countdownAnimator.SetTrigger("Counter");
                    }
                }
                else if (cTime == 0)
                {
                    countdownImage.sprite = countdownSet.sprites[0];

                    if (countdownAnimator)
                    {
                        countdownAnimator.SetTrigger("Fight");
                    }
                }
            }
        }

        /// <summary>
        /// Real time, so the countdown image disappears even if timeScale has been changed.
        /// </summary>
        IEnumerator TurnOffStartGameCounter()
        {
            yield return new WaitForSecondsRealtime(1f);

            countdownImage.gameObject.SetActive(false);
        }


        /// <summary>
        /// The image is hidden after announcerImageTime scaled seconds, unless a newer event kills
        /// this routine first. In that case the newer routine owns the image.
        /// </summary>
        IEnumerator AnnouncerImageRoutine(AnnouncerEventData data)
        {
            if (announcerImage != null)
                announcerImage.enabled = true;

            if (announcerImage != null)
                announcerImage.sprite = data.sprite;

            announcerAnimator.SetTrigger("Play");

            yield return new WaitForSeconds(announcerImageTime);

            if (announcerImage != null)
                announcerImage.enabled = false;
        }
    }
}
