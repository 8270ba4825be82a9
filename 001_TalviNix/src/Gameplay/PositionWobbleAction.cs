/*
 * Oscillates the target's local position around where it was when Run was called, with separate
 * wave type, amplitude, frequency and optional random phase for each axis. Run captures the base
 * position and phases and sets _isMoving. LateUpdate then rebuilds the offset every frame through
 * Curves.EvaluateWave, and Stop clears the flag, which leaves the object at its last offset.
 */
using UnityEngine;
using TalviNix.Utils;
using static TalviNix.Utils.Curves;

namespace TalviNix.Gameplay
{
    public class PositionWobbleAction : Action
    {
        [Header("X")]
        public float xAmplitude;
        public E_WAVE_TYPES xWaveType;
        public float xFrequency = 1f;
        public bool randomStartTimeX;

        [Header("Y")]
        public float yAmplitude;
        public E_WAVE_TYPES yWaveType;
        public float yFrequency = 1f;
        public bool randomStartTimeY;

        [Header("Z")]
        public float zAmplitude;
        public E_WAVE_TYPES zWaveType;
        public float zFrequency = 1f;
        public bool randomStartTimeZ;

        private Transform _transform;

        /// <summary>
        /// Per-axis phase values passed to Curves.EvaluateWave. Each is 0, or a random value from 0
        /// to 1 picked on Run.
        /// </summary>
        private float _startX;
        private float _startY;
        private float _startZ;
        private bool _isMoving;
        /// <summary>
        /// Base local position captured on Run. Offsets are added to it fresh each frame instead of
        /// accumulating, so the object does not drift.
        /// </summary>
        private Vector3 _position;
        private float _xPos;
        private float _yPos;
        private float _zPos;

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
        }

        public override void Run()
        {
            // A second Run while moving is ignored, so the base position is not recaptured at a
            // displaced point.
            if (_isMoving)
                return;

            _isMoving = true;
            _startX = randomStartTimeX ? Random.value : 0f;
            _startZ = randomStartTimeZ ? Random.value : 0f;
            _startY = randomStartTimeY ? Random.value : 0f;
            _position = _transform.localPosition;
        }

        public override void Stop()
        {
            if (!_isMoving)
                return;

            // The base position is not restored, so the object stays at its last wobbled position.
            _isMoving = false;

            StopAllCoroutines();
        }

        private void LateUpdate()
        {
            if (!_isMoving)
                return;

            // A zero amplitude skips the wave and gives that axis no offset.
            _xPos = xAmplitude != 0f ? Curves.EvaluateWave(xWaveType, 0f, xAmplitude, 0f, xFrequency, _startX) : 0f;
            _yPos = yAmplitude != 0f ? Curves.EvaluateWave(yWaveType, 0f, yAmplitude, 0f, yFrequency, _startY) : 0f;
            _zPos = zAmplitude != 0f ? Curves.EvaluateWave(zWaveType, 0f, zAmplitude, 0f, zFrequency, _startZ) : 0f;

            // Offsets follow the parent-space axes because they are added to localPosition. For
            // example, a base of (0,1,0) with a y offset of 0.25 gives (0,1.25,0).
            _transform.localPosition = _position + Vector3.right * _xPos + Vector3.up * _yPos + Vector3.forward * _zPos;
        }
    }
}
