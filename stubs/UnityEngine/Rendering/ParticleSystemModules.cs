// Stand-in for Unity's ParticleSystem modules and value types: module structs that read and write their system's settings.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct MainModule
        {
            private readonly ParticleSystem _ps;

            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem _ps;

            internal ForceOverLifetimeModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._forceEnabled; set => _ps._forceEnabled = value; }
            public MinMaxCurve x { get => _ps._forceX; set => _ps._forceX = value; }
            public MinMaxCurve z { get => _ps._forceZ; set => _ps._forceZ = value; }
            public ParticleSystemSimulationSpace space { get => _ps._forceSpace; set => _ps._forceSpace = value; }
        }

        /// <summary>A value given as a constant, two constants, or a curve (times a multiplier).</summary>
        public struct MinMaxCurve
        {
            private readonly ParticleSystemCurveMode _mode;
            private readonly float _min;
            private readonly float _max;
            private readonly float _multiplier;
            private readonly AnimationCurve _curve;

            public MinMaxCurve(float constant) : this(ParticleSystemCurveMode.Constant, 0f, constant, 1f, null) { }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(ParticleSystemCurveMode.Curve, 0f, 0f, multiplier, curve) { }

            private MinMaxCurve(ParticleSystemCurveMode mode, float min, float max, float multiplier, AnimationCurve curve)
            {
                _mode = mode;
                _min = min;
                _max = max;
                _multiplier = multiplier;
                _curve = curve;
            }

            /// <summary>The largest value it can give.</summary>
            internal float MaxValue
            {
                get
                {
                    // Only the key values are read, so a curve whose tangents bend above its keys
                    // can give more than this in Unity.
                    if (_mode != ParticleSystemCurveMode.Curve) return Mathf.Max(_min, _max);
                    if (_curve == null || _curve.length == 0) return 0f;
                    float max = float.NegativeInfinity;
                    for (int i = 0; i < _curve.length; i++) max = Mathf.Max(max, _curve[i].value);
                    return max * _multiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A start colour (one colour here).</summary>
        public struct MinMaxGradient
        {
            private readonly Color _color;

            public MinMaxGradient(Color color) { _color = color; }

            public Color color => _color;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
