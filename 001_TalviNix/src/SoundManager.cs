/*
 * Keeps one persistent audio manager that plays announcer lines, UI sounds and scene music and
 * turns the player's volume settings into mixer levels. The static Play and LoadSceneSounds
 * methods forward to the instance in GameManagers.Sound and do nothing if none exists. Each scene
 * hands over a SceneSounds, which swaps the announcer and UI tables, the mixer and the music
 * source, then reapplies the stored volumes. Announcer events are queued and played by a coroutine
 * that alternates between two sources, fading the old line as a new one starts. GameManagerCheck
 * must be called to hear match state and timer events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

using TalviNix;

namespace TalviNix
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// The trailing numbers are each value's integer. Unity stores enum fields as integers, so
        /// inserting a value mid-list would shift what existing assets refer to.
        /// </summary>
        public enum AnnouncerEvent
        {
            None,
            BossMegaDamage,     //1
            BossRage,           //2
            HeroesWin,          //3
            BossWins,           //4
            HeroComboDeaths,    //5
            Timer_5,            //6
            Timer_4,            //7
            Timer_3,            //8
            Timer_2,            //9
            Timer_1,            //10
            Timer_0,            //11
            BossRageNoHits,     //12
            BoringGame_1,       //13
            BoringGame_2,       //14
            BoringGame_3,       //15
            HeroRageNoHits,     //16
            HeroRage,           //17
            BossSlowMo,         //18
            BossUpgrade,        //19
            Sickness,           //20
            SecondStage,        //21
            TimesUp,            //22
            SuddenDeath,        //23
            BlueTeamWins,       //24
            RedTeamWins,        //25
        }

        /// <summary>
        /// One announcer table row. PlayAnnouncerEvent queues every row whose eventType matches, so
        /// several rows for one event play one after another.
        /// </summary>
        [System.Serializable]
        public class AnnouncerEventData
        {
            public AnnouncerEvent eventType;
            public AudioClipList clipList;
        }

        /// <summary>
        /// One UI table row. PlayUIEvent plays only the first row that matches an event.
        /// </summary>
        [System.Serializable]
        public class UIEventData
        {
            public UIEvent eventType;
            public AudioClip sound;
        }

        /// <summary>
        /// Stored as integers in assets like AnnouncerEvent, so the order of existing values must
        /// stay fixed.
        /// </summary>
        public enum UIEvent
        {
            None,
            Join,           //1
            Leave,          //2
            Back,           //3
            Ready,          //4
            SelectPrevious, //5
            SelectNext,     //6   *
            Select,         //7
            Submit,         //8
            Navigation,     //9
            ContinuousAction,   //10    *
            Vote_Start,         //11    *
            Vote_Left,          //12    *
            Vote_Right,         //13    *
            Vote_Results,       //14    *
            Hover,              //15    *
            Warning,            //16    *
            TimerTick,          //17    *
        }

        /// <summary>
        /// These two fields record which match manager the state and timer handlers are attached
        /// to, so GameManagerCheck can subscribe again when GameManagers.Match changes.
        /// </summary>
        private bool _gameManagerHook = false;

        private IMatchManager _matchManager;
        //Background Music        
        private Coroutine               _musicFadeRoutine;
        /// <summary>
        /// The time of the last key sets how long the music fade lasts.
        /// </summary>
        public AnimationCurve           musicFadeOutCurve;

        //Announcer
        [HideInInspector]
        public AudioSource              announcerSource;            //Hook
        /// <summary>
        /// The two sources take turns, so a new line starts on one while the previous line fades on
        /// the other.
        /// </summary>
        private AudioSource             _announcerPingSource;
        private AudioSource             _announcerPongSource;

        /// <summary>
        /// One fade handle per source, so a fade can be stopped before its source plays again.
        /// </summary>
        private Coroutine               _announcerPingFade;
        private Coroutine               _announcerPongFade;

        private AnnouncerSoundsConfiguration _announcerSounds;
        /// <summary>
        /// Filled by PlayAnnouncerEvent and drained by AnnouncerQueueRoutine, which clears it
        /// whenever OnEnable restarts it.
        /// </summary>
        private Queue<AnnouncerEventData> _announcerQueue = new Queue<AnnouncerEventData>();
        /// <summary>
        /// True means the next line plays on the ping source. It flips after every line.
        /// </summary>
        private bool                    _ping = true;
        private Coroutine               _announcerQueueRoutine;

        private AudioMixer              _activeMixer;

        [HideInInspector]
        public float                    announcerMinPlayTime = 0.95f;   //Minimum time to play an sound in the queue
        [HideInInspector]
        public Vector2                  announcerVolumeLimits = new Vector2(0.3f, 1.0f);
        [HideInInspector]
        public AnimationCurve           announcerFadeCurve = new AnimationCurve();
        [HideInInspector]
        public float                    announcerFadeTime = 0.5f;

        //UI
        [HideInInspector]
        public AudioSource uiSource;                    //Hook
        private UISoundsConfiguration   _uiSounds;

        /// <summary>
        /// Replaced by each scene's music source in LoadSceneMusic, and the music fade acts on
        /// whichever source is current.
        /// </summary>
        [HideInInspector]
        public AudioSource              musicSource;

        /// <summary>
        /// Set a new SceneSounds reference to the Sound Manager.
        /// </summary>
        static public void LoadSceneSounds(SceneSounds s)
        {
            if(GameManagers.Sound)
            {
                GameManagers.Sound.SetupSceneSounds(s);
            }
        }


        /// <summary>
        /// Play Announcer Source Event
        /// </summary>
        static public void Play(AnnouncerEvent e)
        {
            if(GameManagers.Sound)
            {
                GameManagers.Sound.PlayAnnouncerEvent(e);
            }
        }

        /// <summary>
        /// Play UI Event
        /// </summary>
        static public void Play (UIEvent e)
        {
            if(GameManagers.Sound)
            {
                GameManagers.Sound.PlayUIEvent(e);
            }
        }


        private void Awake()
        {
            // The first instance registers itself and later ones destroy their own GameObject, so
            // only one manager stays alive.
            if (GameManagers.Sound == null)    //If I am the first instance, make me the Singleton
            {
                GameManagers.Sound = this;

                // Persisting across scene loads lets music and queued announcements carry on.
                DontDestroyOnLoad(gameObject);
            }
            else if (GameManagers.Sound != this)            //If a Singleton already exists and you find
            {
                //Then destroy this, enforce the Singleton pattern.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the reference, so a destroyed duplicate leaves
            // the live manager in place.
            if(GameManagers.Sound == this)
            {
                GameManagers.Sound = null;
            }    
        }

        private void OnEnable()
        {
            //Clone announcer source and place object on Sound Manager branch
            Debug.LogFormat("Sound Manager : Audio Configuration : numRealVoices {0} : numVirtualVoices {1}", AudioSettings.GetConfiguration().numRealVoices, AudioSettings.GetConfiguration().numVirtualVoices);
            
            // The null checks stop a re-enable from repeating the setup. Priority 0 is the highest
            // AudioSource priority, so announcer voices are the last Unity drops.
            if(_announcerPingSource == null)
            {
                _announcerPingSource = announcerSource;
                _announcerPingSource.gameObject.name = "AnnouncerSource_Ping";
                _announcerPingSource.priority = 0;
            }

            if(_announcerPongSource == null)
            {
                // The pong copy is a child of this persistent object, so it survives scene loads
                // too.
                GameObject o = Instantiate(announcerSource.gameObject, transform);
                o.name = "AnnouncerSource_Pong";
                o.transform.Defaults();
                _announcerPongSource = o.GetComponent<AudioSource>();
                _announcerPongSource.priority = 0;
            }

            // Restarted on every enable, which also empties the queue. OnDisable stops it.
            _announcerQueueRoutine = StartCoroutine(AnnouncerQueueRoutine());
        }

        private void OnDisable()
        {
            if(_announcerQueueRoutine != null)
            {
                StopCoroutine(_announcerQueueRoutine);
            }

            // Unsubscribes from whichever match manager is current and clears the flag, so the
            // next GameManagerCheck subscribes again.
            if(GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= OnGameStateChanged;
                GameManagers.Match.Timer.OnSecondsTickCountdown -= OnTimerSecondsTick;
            }

            _gameManagerHook = false;
        }

        void Start()
        {
            // Each handler is called once right after subscribing, so the stored levels match the
            // settings without waiting for a change.
            if (PlatformManager.Instance && PlatformManager.Instance.GameSettings != null)
            {
                PlatformManager.Instance.GameSettings.soundVolume.OnValueChanged += _OnSoundVolumeChanged;
                PlatformManager.Instance.GameSettings.musicVolume.OnValueChanged += _OnMusicVolumeChanged;
                PlatformManager.Instance.GameSettings.voiceVolume.OnValueChanged += _OnVoiceVolumeChanged;
                PlatformManager.Instance.GameSettings.combatVolume.OnValueChanged += _OnCombatVolumeChanged;

                _OnSoundVolumeChanged();
                _OnMusicVolumeChanged();
                _OnVoiceVolumeChanged();
                _OnCombatVolumeChanged();
            }
        }

        /// <summary>
        /// Stored linear levels that SetupSceneSounds reapplies to each new mixer. Until settings
        /// are read they are 0.001, which converts to -60 dB.
        /// </summary>
        private float   _masterVolume = 0.001f;
        private float   _musicVolume = 0.001f;
        private float   _voiceVolume = 0.001f;
        private float   _combatVolume = 0.001f;
        private void _OnSoundVolumeChanged()
        {
            _masterVolume = PlatformManager.Instance.GameSettings.soundVolume.Value;
            _ApplyMasterVolume();
        }

        private void _OnMusicVolumeChanged()
        {
            _musicVolume = PlatformManager.Instance.GameSettings.musicVolume.Value;
            _ApplyMusicVolume();
        }

        private void _OnVoiceVolumeChanged()
        {
            _voiceVolume = PlatformManager.Instance.GameSettings.voiceVolume.Value;
            _ApplyVoiceVolume();
        }

        private void _OnCombatVolumeChanged()
        {
            _combatVolume = PlatformManager.Instance.GameSettings.combatVolume.Value;
            _ApplyCombatVolume();
        }


        /// <summary>
        /// Subscribes the state and timer handlers to the current match manager if they are not yet
        /// attached to that same instance. It is safe to call repeatedly.
        /// </summary>
        public void GameManagerCheck()
        {
            if(_gameManagerHook == true)
            {
                // The object casts make this a reference comparison, so a new manager instance
                // clears the flag and leads to a fresh subscription below.
                if((object)_matchManager != (object)GameManagers.Match || _matchManager == null)
                {
                    _gameManagerHook = false;
                }
            }

            if(!_gameManagerHook)
            {
                if(GameManagers.Match != null)
                {
                    _gameManagerHook = true;
                    _matchManager = GameManagers.Match;
                    GameManagers.Match.OnStateChanged += OnGameStateChanged;
                    GameManagers.Match.Timer.OnSecondsTickCountdown += OnTimerSecondsTick;
                }
            }
        }
        
        /// <summary>
        /// End game last match
        /// </summary>
        IEnumerator _EndGameMusicFadeOut(bool directionForward = true)
        {
            // Waits one frame before the first volume change.
            yield return null;

            // The fade lasts until the time of the last key, so a last key at 2.0 means about two
            // seconds of fading.
            float endTime = musicFadeOutCurve.keys[musicFadeOutCurve.keys.Length - 1].time;
            float localTime = 0.0f;

            while (localTime < endTime)
            {
                // Forward reads the curve start to end. Backward reads it from the end, so one
                // curve serves both directions.
                musicSource.volume = musicFadeOutCurve.Evaluate(directionForward ? localTime : endTime - localTime);
                localTime += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// _ApplyMaster Volume to Mixer
        /// </summary>
        private void _ApplyMasterVolume()
        {
            if (_activeMixer)
            {
                // Mixer parameters take decibels, computed as 20 * log10 of the linear level: 1.0
                // gives 0 dB, 0.5 about -6 dB and 0.1 gives -20 dB. The name must match a
                // parameter exposed on the mixer.
                _activeMixer.SetFloat("soundVolume", Mathf.Log10(_masterVolume) * 20.0f);
            }
        }


        /// <summary>
        /// Apply Music Volume to Mixer
        /// </summary>
        private void _ApplyMusicVolume()
        {
            if(_activeMixer)
            {
                _activeMixer.SetFloat("musicVolume", Mathf.Log10(_musicVolume) * 20.0f);
            }
        }

        /// <summary>
        /// Apply Voice Volume to Mixer
        /// </summary>
        private void _ApplyVoiceVolume()
        {
            if (_activeMixer)
            {
                _activeMixer.SetFloat("voiceVolume", Mathf.Log10(_voiceVolume) * 20.0f);
            }
        }

        /// <summary>
        /// Apply Combat Volume to Mixer
        /// </summary>
        private void _ApplyCombatVolume()
        {
            if (_activeMixer)
            {
                _activeMixer.SetFloat("combatVolume", Mathf.Log10(_combatVolume) * 20.0f);
            }
        }

        /// <summary>
        /// Set up new scene sounds.
        /// </summary>
        private void SetupSceneSounds(SceneSounds s)
        {
            // All tables and the mixer change together. The volumes are sent again because the
            // stored levels only reached the previous mixer.
            _announcerSounds = s.announcerSounds;

            _uiSounds = s.uiSounds;

            _activeMixer = s.masterMixer;

            LoadSceneMusic(s.musicSource);

            _ApplyMasterVolume();
            _ApplyMusicVolume();
            _ApplyVoiceVolume();
            _ApplyCombatVolume();
        }

        #region AnnouncerSource

        /// <summary>
        /// Play announcer Event on its scriptable list.
        /// </summary>
        private void PlayAnnouncerEvent(AnnouncerEvent e)
        {
            // Without a scene announcer table, events are dropped instead of queued.
            if(_announcerSounds == null || _announcerSounds.data == null)
            {
                return;
            }

            for (int i = 0; i < _announcerSounds.data.Count; i++)
            {
                if (_announcerSounds.data[i].eventType == e)
                {
                    if (_announcerSounds.data[i].clipList != null)
                    {
                        // Queued only, so several events raised in one frame play in turn and not
                        // at once.
                        _announcerQueue.Enqueue(_announcerSounds.data[i]);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Gameplay Sounds : Cannot play Event type {0}, Audio Clip List reference is NULL!", e.ToString());
                    }
                }
            }
        }

        private void OnGameStateChanged(MatchManager.State state)
        {
            if (state == MatchManager.State.END)
            {
                // Only hero and boss wins have announcements. Other results play nothing.
                var r = GameManagers.Match.Mode.Result;
                switch (r)
                {
                    case MatchMode.MatchResult.HERO_WIN:
                        Play(AnnouncerEvent.HeroesWin);
                        break;
                    case MatchMode.MatchResult.BOSS_WIN:
                        Play(AnnouncerEvent.BossWins);
                        break;
                }
            }
        }

        private void OnTimerSecondsTick(float time)
        {
            // Rounds to the nearest second, so a tick at 4.6 announces Timer_5.
            int timeInt = Mathf.RoundToInt(time);
            switch (GameManagers.Match.GetState())
            {
                case MatchManager.State.COUNTDOWN:
                    // The countdown announces 5 down to 0, while the play phase stops at 1.
                    switch (timeInt)
                    {
                        case 5: Play(AnnouncerEvent.Timer_5); break;
                        case 4: Play(AnnouncerEvent.Timer_4); break;
                        case 3: Play(AnnouncerEvent.Timer_3); break;
                        case 2: Play(AnnouncerEvent.Timer_2); break;
                        case 1: Play(AnnouncerEvent.Timer_1); break;
                        case 0: Play(AnnouncerEvent.Timer_0); break;
                    }
                    break;
                case MatchManager.State.PLAY:
                    switch (timeInt)
                    {
                        case 5: Play(AnnouncerEvent.Timer_5); break;
                        case 4: Play(AnnouncerEvent.Timer_4); break;
                        case 3: Play(AnnouncerEvent.Timer_3); break;
                        case 2: Play(AnnouncerEvent.Timer_2); break;
                        case 1: Play(AnnouncerEvent.Timer_1); break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Read Announcer Queue and play its AudioClipList
        /// </summary>
        IEnumerator AnnouncerQueueRoutine()
        {
            // Starts empty so events queued before a restart are not played.
            _announcerQueue.Clear();

            AudioSource source = null;

            while(true)
            {
                // Checks once per frame while nothing is queued.
                if(_announcerQueue.Count == 0)
                {
                    yield return null;
                    continue;
                }

                //Only fade sources set as valid
                if(source && source.isPlaying)
                {
                    //Start Fade-Out audio previous
                    if(!_ping)
                    {
                        // _ping was flipped after the previous line, so false here means that line
                        // played on the ping source and its fade is stored as the ping fade.
                        _announcerPingFade = StartCoroutine(FadeAnnouncerSource(source));
                    }
                    else
                    {
                        // With the defaults, a second queued line starts 0.95 s after the first.
                        // If the first is still playing, its fade starts then and the new line
                        // begins 0.075 s later, at 1.025 s.
                        _announcerPongFade = StartCoroutine(FadeAnnouncerSource(source));
                    }

                    //Wait 0.075 seconds
                    yield return new WaitForSeconds(0.075f);
                }
                
                //Proceed Dequeue
                AnnouncerEventData d = _announcerQueue.Dequeue();

                //Declare new source
                source = _ping ? _announcerPingSource : _announcerPongSource;

                //Stop Fade Courinte New Source if already running
                if ((_ping && _announcerPingFade != null) || (!_ping && _announcerPongFade != null))
                {
                    // Stops any fade still running on the source about to be reused, so it cannot
                    // pull down the new line. The new line then plays at the upper volume limit,
                    // and the queue waits announcerMinPlayTime before flipping sources.
                    StopCoroutine(_ping ? _announcerPingFade : _announcerPongFade);
                }

                //Play Audio Clip List to new Source
                d.clipList.Play(ref source);

                //Reset Volume
                source.volume = announcerVolumeLimits.y;

                //Wait, minimum time to play the next sound
                yield return new WaitForSeconds(announcerMinPlayTime);

                //Sweep Source Ping/Pong
                _ping = !_ping;
            }
        }

        IEnumerator FadeAnnouncerSource(AudioSource source)
        {
            float localTime = 0.0f;
            while(localTime < announcerFadeTime)
            {
                // localTime / announcerFadeTime runs from 0 to 1. For example, a curve value of
                // 0.5 with limits 0.3 and 1.0 gives a volume of 0.65.
                float f = announcerFadeCurve.Evaluate(localTime / announcerFadeTime);
                source.volume = Mathf.Lerp(announcerVolumeLimits.x, announcerVolumeLimits.y, f);
                localTime += Time.deltaTime;
                yield return null;
            }

            // Ends exactly at the lower limit, whatever the curve's final value.
            source.volume = announcerVolumeLimits.x;
        }
        #endregion

        #region UI Source

        private void PlayUIEvent(UIEvent e)
        {
            // Without a UI table, its list and a UI source, the event is ignored.
            if (_uiSounds && _uiSounds.data != null && uiSource)
            {
                for (int i = 0; i < _uiSounds.data.Count; i++)
                {
                    if (_uiSounds.data[i].eventType == e)
                    {
                        // PlayOneShot lets UI clips overlap on the single source, and the return
                        // means only the first matching row plays.
                        uiSource.PlayOneShot(_uiSounds.data[i].sound);
                        return;
                    }
                }
            }
        }
        #endregion

        #region Music
        public void FadeSceneMusic(bool fadeToSilence)
        {
            // Stopping the old fade keeps two coroutines from writing the music volume at once.
            if(_musicFadeRoutine != null)
            {
                StopCoroutine(_musicFadeRoutine);
            }

            // fadeToSilence becomes the curve direction: true reads musicFadeOutCurve forward and
            // false reads it backward.
            _musicFadeRoutine = StartCoroutine(_EndGameMusicFadeOut(fadeToSilence));
        }


        /// <summary>
        /// Load Scene music.
        /// </summary>
        /// <param name="sceneSource">Music source of the new scene</param>
        private void LoadSceneMusic(AudioSource sceneSource)
        {
            bool    sameClip = false;
            int     preservedMusicTimeSamples = 0;

            // When the new scene's source uses the same clip, its sample position is carried over
            // so the track continues instead of restarting. A source 10 s into a 44.1 kHz clip
            // passes 441000.
            if(musicSource != null && sceneSource != null)
            {
                if (musicSource.clip == sceneSource.clip )
                {
                    sameClip = true;
                    preservedMusicTimeSamples = musicSource.timeSamples;
                }
            }

            if (musicSource)
            {
                musicSource.enabled = false;
                // The old source's whole GameObject is destroyed, not just the component.
                Destroy(musicSource.gameObject);
            }

            if (sceneSource)
            {
                musicSource = sceneSource;
                // Reparenting under the persistent manager lets this source outlive its own scene.
                musicSource.transform.SetParent(this.transform);

                if (sameClip)
                {
                    musicSource.timeSamples = preservedMusicTimeSamples;
                }

                // Playback resumes from the preserved position when the clip is unchanged, and
                // otherwise starts from the beginning.
                musicSource.Play();
            }
        }
        #endregion
    }
}
