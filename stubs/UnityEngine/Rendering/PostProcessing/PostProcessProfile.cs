// Stand-in for the post-processing package's PostProcessProfile: the list of effect settings it holds.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>The settings of that effect, or null when the profile has none.</summary>
        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
                if (s is T t) return t;
            return null;
        }

        internal PostProcessProfile Copy()
        {
            var copy = CreateInstance<PostProcessProfile>();
            copy.name = name;
            foreach (PostProcessEffectSettings s in settings)
                copy.settings.Add(s != null ? Instantiate(s) : null);
            return copy;
        }
    }
}
