/*
 * Runs a timed cutscene as a coroutine. It fades scene music, can swap its own camera for the
 * shared game camera, triggers a camera animation and a fade-in, calls PlayTime every frame until
 * the duration elapses, and then raises OnFinished. Subclasses hook in through Presetup, which
 * runs once before the camera swap, and through PlayTime, whose base version starts the fade-out
 * once the remaining time drops below the fade-out's length. Stop halts the coroutine, so
 * OnFinished is not raised then.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix {
    public class GameCutscene : MonoBehaviour, IGameSequence {
        public FadeToColorPostEffectSettings fadeInConfig;
        public FadeToColorPostEffectSettings fadeOutConfig;

        [Header("General")]
        public float cutSceneDuration = 5f;

        public float cutsceneFov = 35f;

        [Header("Components")]
        public Camera cam;
        public Animator camAnim;

        public bool useGameCamera = false;

        public Action OnFinished;

        protected bool _triggerFadeOut = false;
        protected bool _sceneCleared = false;
        protected bool _isPlaying = false;

        public virtual void Play() {
            StartCoroutine(PlayRoutine());
        }

        public virtual void Stop() {
            StopAllCoroutines();
            _isPlaying = false;
        }

        public virtual bool IsPlaying() {
            return _isPlaying;
        }

        protected virtual void Awake() {
        }

        private void OnSceneCleared() {
            _sceneCleared = true;
        }

        protected virtual IEnumerator PlayRoutine() {
            _isPlaying = true;

            GameManagers.Sound.FadeSceneMusic(true);

            if (useGameCamera) {
                cam.gameObject.SetActive(false);
            }

            // A Presetup exception is logged and swallowed, so the cutscene still plays and
            // OnFinished still fires.
            try {
                Presetup();
            } catch (Exception e) {
                Debug.LogError("Presetup has failed due to exception! " + e);
            }

            if (useGameCamera) {
                var t = GameCamera.instance.transform;

                GameCamera.instance.enabled = false;
                t.SetParent(cam.transform.parent);
                t.Defaults(true, true, true);
                GameCamera.instance.Cam.fieldOfView = cutsceneFov;
                // After DestroyImmediate, cam is reassigned to the game camera, so the fade
                // lookups below act on it.
                DestroyImmediate(cam.gameObject);
                cam = GameCamera.instance.Cam;
            }

            if (camAnim) {
                camAnim.SetTrigger("Start");
            }

            var fadeInComponent = cam.GetComponent<FadeToColorPostEffect>();
            if (fadeInComponent && fadeInConfig) {
                fadeInComponent.Play(fadeInConfig);
            }

            _triggerFadeOut = fadeOutConfig != null;
            var time = 0f;
            while (time < cutSceneDuration) {
                PlayTime(time, cutSceneDuration, time / cutSceneDuration);
                time += Time.deltaTime;
                yield return null;
            }

            // A final call with t = 1 gives subclasses the end state even when the last frame
            // stopped short, e.g. time 4.98 of a 5-second cutscene.
            PlayTime(cutSceneDuration, cutSceneDuration, 1f);

            _isPlaying = false;

            if (OnFinished != null) OnFinished();
        }

        protected virtual void Presetup() { }

        protected virtual void PlayTime(float time, float totalTime, float t) {
            // With totalTime 5 and a fade-out time of 1, the fade-out starts on the first frame
            // past 4, and clearing the flag plays it once.
            if (_triggerFadeOut && time > (totalTime - fadeOutConfig.time)) {
                _triggerFadeOut = false;
                var fadeOutComponent = cam.GetComponent<FadeToColorPostEffect>();
                if (fadeOutComponent && fadeOutConfig) {
                    fadeOutComponent.Play(fadeOutConfig);
                }
            }
        }
    }
}
