/*
 * Plays an end-of-match sequence. It starts with an optional curtain shown through its own camera
 * and, unless only the result screen is requested, continues with a timed cutscene that borrows
 * the game camera. PlayRoutine fades the scene music and runs CourtainRoutine when
 * courtainDuration is non-zero. It then shows mainParent, calls the Presetup hook, moves the game
 * camera into the cutscene camera's place and calls PlayTime every frame until cutSceneDuration
 * has elapsed. PlayTime starts the fade-out once, near the end. Subclasses fill in Presetup to
 * place models, and GetBossAvatar picks one of four boss models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Gameplay;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    public class EndGameCutscene : GameCutscene
    {
        [Header("Components")]
        public GameObject mainParent;
        public GameObject endGameCourtainPrefab;
        public Camera curtainCam;
        public Transform curtainParent;
        public Gameplay.Action courtainAction;

        [Header("General")]
        public string parentName = "EndGameCutscene";
        public float courtainDuration = 3f;

        protected bool _resultScreenOnly;

        /// <summary>
        /// Write-only switch. When true, PlayRoutine skips the cutscene after the curtain. Awake
        /// resets it to false, so it must be set after Awake.
        /// </summary>
        public bool CurtainOnly { set => _resultScreenOnly = value; }

        /// <summary>
        /// Keeps the curtain camera and the cutscene root hidden until Play.
        /// </summary>
        protected override void Awake()
        {
            if (curtainCam)
            {
                curtainCam.enabled = false;
            }
            if (mainParent)
            {
                mainParent.SetActive(false);
            }
            
            _resultScreenOnly = false;
        }

        public override void Play()
        {
            // Reparents under CUTSCENES/parentName only when both objects exist, but the local
            // transform is reset whenever parentName is non-empty.
            if (!string.IsNullOrEmpty(parentName))
            {
                var cutscene = GameObject.Find("CUTSCENES");
                if (cutscene)
                {
                    var parent = cutscene.transform.Find(parentName);
                    if (parent)
                    {
                        transform.SetParent(parent);
                    }
                }

                transform.Defaults();
            }
            
            StartCoroutine(PlayRoutine());
        }

        private void OnSceneCleared()
        {
            _sceneCleared = true;
        }

        /// <summary>
        /// Waits one frame after spawning the curtain and before switching cameras. It then shows
        /// the curtain through curtainCam for courtainDuration seconds, re-enables the game camera
        /// and destroys the curtain.
        /// </summary>
        protected virtual IEnumerator CourtainRoutine()
        {
            curtainParent.rotation = Quaternion.Euler(Vector3.zero);
            var curtain = Instantiate(endGameCourtainPrefab, curtainParent);
            curtain.transform.Defaults();
                
            yield return null;
            
            curtainCam.enabled = true;
            GameCamera.instance.enabled = false;
            GameCamera.instance.Cam.enabled = false;

            courtainAction.Run();

            yield return new WaitForSeconds(courtainDuration);

            GameCamera.instance.enabled = true;
            GameCamera.instance.Cam.enabled = true;
            
            Destroy(curtain);
            
            curtainCam.enabled = false;
        }

        protected override IEnumerator PlayRoutine()
        {
            _isPlaying = true;

            GameManagers.Sound.FadeSceneMusic(true);
            
            // A duration of 0 skips the curtain entirely.
            if (courtainDuration != 0)
                yield return StartCoroutine(CourtainRoutine());

            
            if (!_resultScreenOnly)
            {
                mainParent.SetActive(true);
                cam.gameObject.SetActive(false);

                // A Presetup exception is logged and swallowed, so the camera handover and
                // OnFinished still run.
                try
                {
                    Presetup();
                }
                catch (Exception e)
                {
                    Debug.LogError("Presetup has failed due to exception! " + e);
                }

                // The game camera replaces the cutscene camera: it is parented where that camera
                // was, reset and given cutsceneFov. The original camera object is then destroyed
                // and cam points at the game camera, so PlayTime's fade lookup finds the effect
                // there.
                var gameCameraTransform = GameCamera.instance.transform;
                GameCamera.instance.enabled = false;
                gameCameraTransform.SetParent(cam.transform.parent);
                gameCameraTransform.Defaults();
                GameCamera.instance.Cam.fieldOfView = cutsceneFov;

                DestroyImmediate(cam.gameObject);
                cam = GameCamera.instance.Cam;


                camAnim.SetTrigger("Start");

                var fade = cam.GetComponent<FadeToColorPostEffect>();
                if (fade && fadeInConfig)
                {
                    fade.Play(fadeInConfig);
                }

                _triggerFadeOut = fadeOutConfig != null;

                // With cutSceneDuration 5 at 60 fps, PlayTime receives t from 0 to just under 1
                // over about 300 frames; the call after the loop passes exactly 1.
                float time = 0f;
                while (time < cutSceneDuration)
                {
                    PlayTime(time, cutSceneDuration, time / cutSceneDuration);
                    time += Time.deltaTime;
                    yield return null;
                }

                PlayTime(cutSceneDuration, cutSceneDuration, 1f);
            }
            else
            {
                // Only the result-screen path calls FadeSceneMusic with false.
                GameManagers.Sound.FadeSceneMusic(false);
            }

            _isPlaying = false;
            OnFinished?.Invoke();
        }

        protected override void Presetup()
        {
        }

        protected override void PlayTime(float time, float totalTime, float t)
        {
            // With totalTime 10 and a fade-out time of 2, the fade-out starts on the first frame
            // past 8 seconds. Clearing the flag keeps it to a single start.
            if (_triggerFadeOut && time > (totalTime - fadeOutConfig.time))
            {
                _triggerFadeOut = false;
                var fade = cam.GetComponent<FadeToColorPostEffect>();
                if (fade && fadeOutConfig)
                {
                    fade.Play(fadeOutConfig);
                }
            }
        }

        /// <summary>
        /// Instantiates the win or lose model, using the upgraded variant when asked. Without a
        /// configuration it returns an empty object named "No boss", so callers can still parent
        /// it.
        /// </summary>
        protected GameObject GetBossAvatar(BossAvatarConfiguration avatarConfiguration, bool win, bool upgraded)
        {
            if (avatarConfiguration)
            {
                return Instantiate(win
                    ? (upgraded ? avatarConfiguration.geoCutsceneWinUpgraded : avatarConfiguration.geoCutsceneWin)
                    : (upgraded
                        ? avatarConfiguration.geoCutsceneLoseUpgraded
                        : avatarConfiguration.geoCutsceneLose));
            }

            return new GameObject("No boss");
        }
    }
}
