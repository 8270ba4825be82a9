/*
 * Oscillates the target's world rotation around a base rotation, with separate wave type,
 * amplitude and frequency for each axis. The base rotation is captured in Awake and, when
 * initializeOnRun is set, captured again on each Run. LateUpdate applies the wave angles every
 * frame while _isMoving is set, and Stop only clears that flag, leaving the last wobbled rotation
 * in place.
 */
using UnityEngine;

using TalviNix.Utils;
using static TalviNix.Utils.Curves;

namespace TalviNix.Gameplay
{
    public class RotationWobbleAction : Action
    {
        [Header("X")]
        public float xAmplitude;
        public E_WAVE_TYPES xWaveType;
        public float xFrequency = 1f;

        [Header("Y")]
        public float yAmplitude;
        public E_WAVE_TYPES yWaveType;
        public float yFrequency = 1f;

        [Header("Z")]
        public float zAmplitude;
        public E_WAVE_TYPES zWaveType;
        public float zFrequency = 1f;

        /// <summary>
        /// When false, every Run wobbles around the rotation recorded in Awake, even if the object
        /// has turned since then.
        /// </summary>
        public bool initializeOnRun;

        private Transform _transform;

        private bool _isMoving;
        private float _xRot;
        private float _yRot;
        private float _zRot;
        private Quaternion _rotation;

        private void Awake()
        {
            if (target != null)
            {
                _transform = target.transform;
            }
            else
            {
                _transform = transform;
            }

            if (_transform == null)
            {
                Debug.LogError("RotationWobbleAction cannot find the transform component!");
            }

            _rotation = _transform.rotation;
        }

        public override void Run()
        {
            if (_isMoving)
                return;

            // Repeats the lookup when the cached transform is missing, for example when Run is
            // called before this object's Awake has run.
            if (_transform == null)
                Awake();

            if (initializeOnRun)
                _rotation = _transform.rotation;

            _isMoving = true;
        }

        public override void Stop()
        {
            if (!_isMoving)
                return;

            _isMoving = false;
        }

        private void LateUpdate()
        {
            if (!_isMoving)
                return;

            // Each wave value is used as an angle in degrees. A zero amplitude keeps that axis at
            // 0.
            _xRot = xAmplitude != 0f ? Curves.EvaluateWave(xWaveType, 0f, xAmplitude, 0f, xFrequency) : 0f;
            _yRot = yAmplitude != 0f ? Curves.EvaluateWave(yWaveType, 0f, yAmplitude, 0f, yFrequency) : 0f;
            _zRot = zAmplitude != 0f ? Curves.EvaluateWave(zWaveType, 0f, zAmplitude, 0f, zFrequency) : 0f;

            // Multiplying on the right applies the wobble in the base rotation's own frame. For
            // example, a y value of 10 turns the object 10 degrees about its own up axis from the
            // base.
            _transform.rotation = _rotation * Quaternion.Euler(_xRot, _yRot, _zRot);
        }
    }
}
