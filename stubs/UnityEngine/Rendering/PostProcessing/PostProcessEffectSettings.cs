// Stand-in for the post-processing package's PostProcessEffectSettings and its parameters: values kept as set.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    /// <summary>A value the effect uses.</summary>
    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }
}
