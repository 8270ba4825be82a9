using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Periodic waves read at the game time.
    /// </summary>
    public static class Curves
    {
        public enum E_WAVE_TYPES
        {
            SIN,
            COS,
            SQUARE,
            TRIANGLE,
            SAWTOOTH
        }

        /// <summary>
        /// offset + amplitude * wave, where the wave runs frequency cycles a second from
        /// startTime and phase (in cycles) shifts it. Every wave spans -1..1.
        /// </summary>
        public static float EvaluateWave(E_WAVE_TYPES type, float offset, float amplitude, float phase, float frequency, float startTime = 0f)
        {
            float cycles = (Time.time - startTime) * frequency + phase;
            float fraction = cycles - Mathf.Floor(cycles);
            float wave;
            switch (type)
            {
                case E_WAVE_TYPES.COS:
                    wave = Mathf.Cos(fraction * 2f * Mathf.PI);
                    break;
                case E_WAVE_TYPES.SQUARE:
                    wave = fraction < 0.5f ? 1f : -1f;
                    break;
                case E_WAVE_TYPES.TRIANGLE:
                    wave = 1f - 4f * Mathf.Abs(fraction - 0.5f);
                    break;
                case E_WAVE_TYPES.SAWTOOTH:
                    wave = 2f * fraction - 1f;
                    break;
                default:
                    wave = Mathf.Sin(fraction * 2f * Mathf.PI);
                    break;
            }
            return offset + amplitude * wave;
        }
    }
}
