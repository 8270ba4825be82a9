// Stand-in for Unity's UnityEngine.AsyncOperation (and ResourceRequest): work the engine finishes over frames.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;
        internal bool _isDone;
        internal float _progress;

        public AsyncOperation() { }

        public bool isDone => _isDone;
        public float progress => _progress;
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            if (_isDone) return;
            _isDone = true;
            _progress = 1f;
            Action<AsyncOperation> handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;
    }
}
