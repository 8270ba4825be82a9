/*
 * Maps emotes from several configured contexts onto one flat global index range. Awake wraps each
 * context config in a container that remembers where its block starts, placing the blocks back to
 * back in list order. GetEmoteGlobalIdx turns a context tag and local id into a global index, and
 * GetEmoteData turns a global index back into the emote. Both log errors and return -1 or an empty
 * EmoteData instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.UI
{
    public class EmotesManager : MonoBehaviour
    {
        [Header("Emotes Config")]
        public List<EmotesContextConfig> emotesContexts;

        [Header("Prefabs")]
        public EmotesSelector emotesSelector;

        private List<EmoteContextContainer> _contextContainers;

        private void Awake()
        {
            _contextContainers = new List<EmoteContextContainer>();

            // Running offset: with contexts of 4 and 6 emotes, the first covers 0 to 3 and the
            // second 4 to 9.
            var startIndex = 0;
            for (int i = 0; i < emotesContexts.Count; ++i)
            {
                var container = new EmoteContextContainer(emotesContexts[i], startIndex);
                startIndex += container.Size; 

                _contextContainers.Add(container);
            }
        }

        public EmoteData GetEmoteData(int idx)
        {
            // List.Find returns a default container when nothing matches. Its config is null, so
            // Size is 0 and the error branch below is taken.
            var container = _contextContainers.Find(e => e.IsValidGlobalIdx(idx));
            
            if (container.Size <= 0)
            {
                Debug.LogError("Invalid or empty EmoteContextContainer when looking for: " + idx);
                return new EmoteData();
            }

            return container.GetEmoteData(idx);
        }

        public int GetEmoteGlobalIdx(int emoteId, string contextTag)
        {
            // Tag matching is exact, and the first context with the tag wins.
            var container = _contextContainers.Find(e => e.ContextTag.Equals(contextTag));

            if (container.Size <= 0)
            {
                Debug.LogError("Invalid or empty EmoteContextContainer: " + contextTag + " " + emoteId);
                return -1;
            }

            return container.ToGlobalIdx(emoteId);
        }

        /// <summary>
        /// Value type holding one context's config and its offset into the global range.
        /// </summary>
        private struct EmoteContextContainer
        {
            private EmotesContextConfig _contextConfig;
            private int _startingIdx;

            public EmotesContextConfig ContextConfig { get { return _contextConfig; } }
            public string ContextTag { get { return _contextConfig == null ? string.Empty : _contextConfig.emotesContextTag; } }
            public int StartingIndex { get { return _startingIdx; } }
            public int Size { get { return _contextConfig == null ? 0 : _contextConfig.emotes.Length; } }

            /// <summary>
            /// True from the start offset up to, but not including, the start plus the emote count.
            /// </summary>
            public bool IsValidGlobalIdx(int globalIdx)
            {
                if (globalIdx < _startingIdx || globalIdx >= _startingIdx + _contextConfig.emotes.Length)
                    return false;

                return true;
            }

            public EmoteContextContainer(EmotesContextConfig cfg, int indexOffset)
            {
                _contextConfig  = cfg;
                _startingIdx    = indexOffset;
            }

            public EmoteData GetEmoteData(int globalIdx)
            {
                if (_contextConfig != null)
                {
                    if (!IsValidGlobalIdx(globalIdx))
                    {
                        Debug.LogError("GetEmoteData for " + ContextTag + " called with out of range globalIdx: " + globalIdx);
                        return new EmoteData();
                    }

                    return _contextConfig.emotes[globalIdx - _startingIdx];
                }

                return new EmoteData();
            }

            /// <summary>
            /// Local id 2 in a context starting at 4 gives 6. Ids outside the context's emote array
            /// give -1.
            /// </summary>
            public int ToGlobalIdx(int id)
            {
                if (_contextConfig != null)
                {
                    if (id < 0 || id >= _contextConfig.emotes.Length)
                    {
                        Debug.LogError("GetEmoteData for " + ContextTag + " called with out of range id: " + id);
                        return -1;
                    }

                    return id + _startingIdx;
                }

                return -1;
            }
        }
    }
}
