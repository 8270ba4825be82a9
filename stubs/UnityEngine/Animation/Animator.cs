// Stand-in for Unity's UnityEngine.Animator: keeps its parameters, layer weights and the state each layer was told to play; plays no curves.
// A controller's trigger-played state runs for its clip's length and sends the clip's events.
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
        // Per layer: the trigger-played clip running and its time.
        private readonly Dictionary<int, (AnimationClip clip, float time, string exitState)> _clipsPlaying = new Dictionary<int, (AnimationClip, float, string)>();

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
                _clipsPlaying.Clear();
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

        /// <summary>Starts the states whose trigger is set, moves the running clips on and sends the events they pass.</summary>
        private void _RunClips()
        {
            if (_controller == null) return;
            foreach (var (layer, parameter, clip, exitState) in _controller._states)
            {
                if (!_bools.TryGetValue(parameter, out bool set) || !set || _clipsPlaying.ContainsKey(layer)) continue;
                _bools[parameter] = false;
                _clipsPlaying[layer] = (clip, 0f, exitState);
                Play(clip.name, layer);
            }
            foreach (int layer in new List<int>(_clipsPlaying.Keys))
            {
                var (clip, time, exitState) = _clipsPlaying[layer];
                float next = time + Time.deltaTime * speed;
                foreach (var (at, function, parameter) in clip._events)
                    if (at >= time && at < next && gameObject != null) gameObject.SendMessage(function, parameter, SendMessageOptions.DontRequireReceiver);
                if (next < clip._length) _clipsPlaying[layer] = (clip, next, exitState);
                else
                {
                    _clipsPlaying.Remove(layer);
                    Play(exitState, layer);
                }
            }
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

        internal override void NativeUpdate()
        {
            _RunClips();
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
    }
}
