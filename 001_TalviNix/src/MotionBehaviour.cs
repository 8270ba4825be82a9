using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Moves its object along a path given as Vector3 parameters. Setup takes the parameters,
    /// Play starts the motion, and each frame moves the object until the motion ends by itself,
    /// which raises OnMotionEnded, or is stopped.
    /// </summary>
    public abstract class MotionBehaviour : MonoBehaviour
    {
        public event Action<MotionBehaviour> OnMotionEnded;

        private Transform _transform;
        private bool _playing;
        private bool _moved;

        public Transform Transform
        {
            get
            {
                if (_transform == null)
                {
                    _transform = transform;
                }
                return _transform;
            }
        }

        /// <summary>
        /// Returns false when the parameters do not describe a motion of this kind.
        /// </summary>
        public abstract bool Setup(Vector3[] parameters);

        /// <summary>
        /// Changes the path of a running motion; kinds with no changeable path ignore it.
        /// </summary>
        public virtual void UpdateMotion(Vector3[] parameters)
        {
        }

        public virtual void Play()
        {
            _playing = true;
            _moved = false;
        }

        public virtual void Stop()
        {
            _playing = false;
        }

        /// <summary>
        /// Waits until the playing motion has placed its object once; returns at once when it is
        /// not playing.
        /// </summary>
        public IEnumerator WaitForMotionUpdate()
        {
            while (_playing && !_moved)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Moves the object by one step; returns false once the motion has reached its end.
        /// </summary>
        protected abstract bool _Move(float deltaTime);

        protected virtual void Update()
        {
            if (!_playing)
            {
                return;
            }

            bool running = _Move(Time.deltaTime);
            _moved = true;
            if (!running)
            {
                _playing = false;
                OnMotionEnded?.Invoke(this);
            }
        }
    }
}
