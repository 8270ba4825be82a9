// Stand-in for Unity's UnityEngine.ParticleSystem: its settings (modules) kept, and whether it plays and still has particles; none are simulated or drawn.
using System;

namespace UnityEngine
{
    public sealed partial class ParticleSystem : Component
    {
        private enum State { Stopped, Playing, Stopping }

        // Module settings (the module structs read and write these).
        internal MinMaxCurve _startLifetime = 5f;
        internal MinMaxGradient _startColor = Color.white;
        internal bool _forceEnabled;
        internal MinMaxCurve _forceX, _forceZ;
        internal ParticleSystemSimulationSpace _forceSpace = ParticleSystemSimulationSpace.Local;

        private State _state;
        private bool _emitting;
        /// <summary>The system's own clock; particles live until it reaches _particlesEnd.</summary>
        private float _clock;
        private float _particlesEnd;

        public MainModule main => new MainModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);

        /// <summary>From Play until it has stopped emitting by Stop, or its last particle died.</summary>
        public bool isPlaying => _state == State.Playing;

        private bool HasParticles => _clock < _particlesEnd;

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.PlaySelf();
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.StopSelf(stopBehavior);
        }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.ClearSelf();
        }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
                if (ps._emitting || ps.HasParticles) return true;
            return false;
        }

        private ParticleSystem[] Family(bool withChildren)
            => withChildren && _gameObject != null ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        private void PlaySelf()
        {
            if (_state == State.Playing && _emitting) return;
            _state = State.Playing;
            _emitting = true;
        }

        private void StopSelf(ParticleSystemStopBehavior behavior)
        {
            if (_state == State.Stopped) return;
            _emitting = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) ClearSelf();
            _state = HasParticles ? State.Stopping : State.Stopped;
        }

        private void ClearSelf() => _particlesEnd = _clock;

        /// <summary>While it emits (each frame), the newest particle lives a lifetime from now.</summary>
        private void ExtendParticles() => _particlesEnd = Math.Max(_particlesEnd, _clock + Math.Max(0f, _startLifetime.MaxValue));

        internal override void NativeOnEnable()
        {
            // Always plays on enable; Unity does so only when Play On Awake is set.
            PlaySelf();
        }

        internal override void NativeOnDisable()
        {
            StopSelf(ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        internal override void NativeUpdate()
        {
            if (_state == State.Stopped) return;
            _clock += Time.deltaTime;
            if (_emitting) ExtendParticles();
            if (!_emitting && !HasParticles) _state = State.Stopped;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    internal enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1
    }
}
