/*
 * Plays a sequence of logo sprites once Unity's splash screen has finished. For each configured
 * screen, the CanvasGroup fades in over fadeIn seconds, holds full opacity for that screen's
 * duration, then fades out over fadeOut seconds. Running is true from the end of the splash until
 * the sequence ends. After that, the late loading icon is activated and subscribers to the end
 * event are called.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace TalviNix.UI
{
    public class LoadingScreen : MonoBehaviour
    {
        public delegate void OnLoadingScreenEnded();
        public event OnLoadingScreenEnded OnLoadingScreenEndHandler;

        public static LoadingScreen Instance { get; private set; }

        public LoadingScreenConfiguration config;

        public float fadeIn = 0.5f;
        public float fadeOut = 1.2f;

        public GameObject lateLoadingIcon = null;

        public bool Running { get => _running; }

        private Image _image;
        private CanvasGroup _group;

        private bool _running = false;

        void Awake()
        {
            Instance = this;

            _image = GetComponent<Image>();
            _group = GetComponent<CanvasGroup>();
        }

        void OnDestroy()
        { 
            Instance = null; 
        }

        void Start()
        {
            StartCoroutine(CycleLogos());
        }

        IEnumerator CycleLogos()
        {
            yield return new WaitUntil(() => SplashScreen.isFinished);

            _running = true;

            // An extra fadeIn-long pause comes before the first logo.
            yield return new WaitForSeconds(fadeIn);

            // With no configuration, the coroutine goes straight to the end steps.
            if (config != null)
            {
                foreach (LoadingScreenConfiguration.Screen logo in config.screens)
                {
                    _image.sprite = logo.screen;

                    // Time.time is scaled time, so the fades and holds stretch or shrink with
                    // Time.timeScale.
                    float startTime = Time.time;

                    while (Time.time - startTime < fadeIn)
                    {
                        // With fadeIn 0.5 and 0.25 seconds elapsed, alpha is 0.5. Each loop stops
                        // before reaching its limit, so the last fade-in alpha is under 1 (the
                        // hold then sets 1 if duration is positive), and the last fade-out alpha
                        // stays above 0.
                        _group.alpha = Mathf.Clamp((Time.time - startTime) / fadeIn, 0f, 1f);
                        yield return null;
                    }

                    startTime = Time.time;

                    while (Time.time - startTime < logo.duration)
                    {
                        _group.alpha = 1f;
                        yield return null;
                    }

                    startTime = Time.time;

                    while (Time.time - startTime < fadeOut)
                    {
                        _group.alpha = Mathf.Clamp(1f - (Time.time - startTime) / fadeOut, 0f, 1f);
                        yield return null;
                    }
                }
            }

            _running = false;


            if(lateLoadingIcon != null)
            {
                lateLoadingIcon.SetActive(true);
            }

            if (OnLoadingScreenEndHandler != null)
            {
                OnLoadingScreenEndHandler();
            }
        }
    }
}
