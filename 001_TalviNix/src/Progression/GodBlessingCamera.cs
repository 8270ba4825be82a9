/*
 * Drives a white-out effect by animating post exposure on the ColorGrading setting of the camera's
 * PostProcessVolume profile. Start snaps exposure to a blinded level and marks the state as
 * blinded. Setting LightBlinded later runs a coroutine that moves exposure along whiteAnimCurve in
 * the matching direction. Each routine stops early if the flag flips, and _blindValue tracks
 * progress from 0 to 1. Awake publishes the component through the static Instance property.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace TalviNix.Progression
{
    public class GodBlessingCamera : MonoBehaviour
    {
        [Header("References")]
        public Camera myCam;

        [Header("Parameters")]
        public AnimationCurve whiteAnimCurve;
        public float whiteTransitionTime;
        public bool useWhiteBlind = true;

        float _blindValue;
        bool _lightBlinded;

        public static GodBlessingCamera Instance
        {
            get; protected set;
        }

        public bool LightBlinded
        {
            get
            {
                // Stays true during the fade out, while _blindValue is still above zero, and not
                // only while the flag is set.
                return (_lightBlinded || _blindValue > 0.0f);
            }
            set
            {
                // Setting the current value again returns here, so repeating it starts no new
                // routine.
                if (!useWhiteBlind)
                {
                    return;
                }
                if (value == _lightBlinded)
                {
                    return;
                }
                _lightBlinded = value;
                if (value)
                {
                    StartCoroutine(BlindingRoutine());
                }
                else
                {
                    StartCoroutine(DeblindgingRoutine());
                }
            }
        }

        void Awake()
        {
            Instance = this;
            if (myCam == null)
            {
                myCam = Camera.main;
            }
        }

        void Start()
        {
            if (!useWhiteBlind)
            {
                return;
            }
            PostProcessVolume postProcessingBehaviour = myCam.GetComponent<PostProcessVolume>();
            if (postProcessingBehaviour)
            {
                postProcessingBehaviour.profile.GetSetting<ColorGrading>().postExposure.value = 11.0f;
            }
            // The flag is set directly, without a coroutine, so _blindValue stays 0. A later false
            // starts the fade out from the end of the curve.
            _lightBlinded = true;
        }

        IEnumerator BlindingRoutine()
        {
            yield return null;
            float blindTimer = 0.0f;
            PostProcessVolume postProcessingBehaviour = myCam.GetComponent<PostProcessVolume>();

            if (postProcessingBehaviour)
            {
                ColorGrading whiteScreen = postProcessingBehaviour.profile.GetSetting<ColorGrading>();

                if (whiteScreen)
                {
                    while (blindTimer < whiteTransitionTime && _lightBlinded)
                    {
                        blindTimer += Time.deltaTime;
                        // The curve is sampled in seconds, while _blindValue is normalized. With
                        // whiteTransitionTime 2, after 0.5 s the curve is read at 0.5 and
                        // _blindValue is 0.25.
                        _blindValue = blindTimer / whiteTransitionTime;
                        whiteScreen.postExposure.value = whiteAnimCurve.Evaluate(blindTimer);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            _blindValue = 1.0f;
        }

        IEnumerator DeblindgingRoutine()
        {
            // The curve is run backwards from whiteTransitionTime. With 2 s, after 0.5 s the curve
            // is read at 1.5 and _blindValue is 0.75.
            float blindTimer = whiteTransitionTime;
            PostProcessVolume postProcessingBehaviour = myCam.GetComponent<PostProcessVolume>();

            if (postProcessingBehaviour)
            {
                ColorGrading whiteScreen = postProcessingBehaviour.profile.GetSetting<ColorGrading>();

                if (whiteScreen)
                {
                    while (blindTimer >= 0.0f && !_lightBlinded)
                    {
                        blindTimer -= Time.deltaTime;
                        _blindValue = blindTimer / whiteTransitionTime;
                        whiteScreen.postExposure.value = whiteAnimCurve.Evaluate(blindTimer);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            _blindValue = 0.0f;
        }
    }
}
