// Stand-in for Unity's UnityEngine.Animator: keeps its parameters, layer weights and the state each layer was told to play; plays no curves; the entry state's clip (from each enable) and a trigger's clip play for their animation events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();
        private readonly Dictionary<int, AnimatorStateInfo> _pending = new Dictionary<int, AnimatorStateInfo>();
        private RuntimeAnimatorController _controller;
        // The controller's behaviours, copied for this animator as Unity does (a copy of the animator makes its own).
        private List<(int layer, StateMachineBehaviour behaviour)> _behaviours;
        private int _behavioursOwner;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set
            {
                if (_controller == value) return;
                _controller = value;
                _behaviours = null;
                _states.Clear();
                _pending.Clear();
                _layerWeights.Clear();
            }
        }

        // ---- Parameters ----

        /// <summary>The CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => _ints[id] = value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool v) && v;

        /// <summary>A trigger is a bool that stays set until reset (no transition consumes it here).</summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _bools[id] = false;

        // ---- Layers ----

        public int GetLayerIndex(string layerName) => _controller != null ? _controller._layers.IndexOf(layerName) : (layerName == "Base Layer" ? 0 : -1);

        /// <summary>The base layer weighs 1; other layers start at 0.</summary>
        public float GetLayerWeight(int layerIndex) => _layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

        // ---- States ----

        private string LayerName(int layer)
            => _controller != null && layer >= 0 && layer < _controller._layers.Count ? _controller._layers[layer] : (layer == 0 ? "Base Layer" : "Layer " + layer);

        /// <summary>The layer moves to the state at the animator's next update (layer -1 means the base layer).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer < 0) layer = 0;
            _pending[layer] = new AnimatorStateInfo
            {
                m_Name = StringToHash(stateName),
                m_FullPath = StringToHash(LayerName(layer) + "." + stateName)
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => _states.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : default;

        // ---- Behaviours ----

        private List<(int layer, StateMachineBehaviour behaviour)> Behaviours()
        {
            if (_behaviours != null && _behavioursOwner == _instanceId) return _behaviours;
            _behaviours = new List<(int, StateMachineBehaviour)>();
            _behavioursOwner = _instanceId;
            if (_controller != null)
                foreach (var (layer, template) in _controller._behaviours)
                    if (template != null) _behaviours.Add((layer, Instantiate(template)));
            return _behaviours;
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (var (_, b) in Behaviours())
                if (b is T t) return t;
            return null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var found = new List<T>();
            foreach (var (_, b) in Behaviours())
                if (b is T t) found.Add(t);
            return found.ToArray();
        }

        // The clip a trigger's transition plays, how far it has played and its next event.
        private AnimationClip _clip;
        private float _clipTime;
        private int _nextEvent;

        internal override void NativeOnEnable()
        {
            _clip = _controller != null ? _controller._entryClip : null;
            _clipTime = 0f;
            _nextEvent = 0;
        }

        internal override void NativeUpdate()
        {
            _PlayClips();
            if (_pending.Count == 0) return;
            var moves = new List<KeyValuePair<int, AnimatorStateInfo>>(_pending);
            _pending.Clear();
            foreach (var move in moves)
            {
                int layer = move.Key;
                bool had = _states.TryGetValue(layer, out AnimatorStateInfo old);
                _states[layer] = move.Value;
                foreach (var (l, b) in Behaviours().ToArray())
                {
                    if (l != layer) continue;
                    try
                    {
                        if (had) b.OnStateExit(this, old, layer);
                        b.OnStateEnter(this, move.Value, layer);
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        /// <summary>
        /// A set trigger that leads to a clip starts it (the trigger is consumed; the base layer's state is the clip's,
        /// named as it); the playing clip advances by the scaled frame time and sends each event it passes to the scripts
        /// of this object, as Unity's animation events; at its end the base layer is back in the entry state.
        /// </summary>
        private void _PlayClips()
        {
            if (_controller != null)
                foreach (var pair in _controller._triggerClips)
                    if (GetBool(pair.Key))
                    {
                        ResetTrigger(pair.Key);
                        _clip = pair.Value;
                        _clipTime = 0f;
                        _nextEvent = 0;
                        Play(_clip.name);
                        break;
                    }
            if (_clip == null) return;
            _clipTime += Time.deltaTime * speed;
            AnimationClip clip = _clip;
            while (_clip == clip && _nextEvent < clip._events.Length && clip._events[_nextEvent].time <= _clipTime)
            {
                var ev = clip._events[_nextEvent++];
                try { gameObject.SendMessage(ev.function, ev.parameter); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (_clip == clip && _clipTime >= clip._length && _nextEvent >= clip._events.Length)
            {
                _clip = null;
                // The transition back: the base layer's state is the entry state again (its clip is not replayed).
                if (clip != _controller?._entryClip && _controller?._entryClip != null) Play(_controller._entryClip.name);
            }
        }
    }
}
