// Stand-in for the post-processing package's PostProcessEffectSettings and its parameters: values kept as set.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    /// <summary>A value the effect uses when overrideState is on.</summary>
    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }
}
