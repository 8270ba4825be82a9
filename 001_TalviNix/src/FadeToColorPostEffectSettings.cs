/*
 * Asset describing one fade: its duration in seconds, its color, a value curve sampled over 0 to
 * 1, and whether the effect disables itself afterwards.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "FadeToColorConfig", menuName = "TalviNix/Config/Misc/FadeToColor")]
    public class FadeToColorPostEffectSettings : ScriptableObject
    {
        public float time;
        public Color color;
        public AnimationCurve curve;
        public bool disableOnEnd = true;
    }
}
