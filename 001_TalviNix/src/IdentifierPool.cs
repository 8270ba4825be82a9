using System.Collections.Generic;

namespace TalviNix
{
    /// <summary>
    /// Hands out unique int ids starting at firstId, lowest free id first. It starts with count
    /// ids and adds growBy more each time they run out; a released id is handed out again.
    /// </summary>
    public class IdentifierPool
    {
        private int _firstId;
        private int _nextId;
        private int _growBy;
        private List<int> _free = new List<int>();

        public IdentifierPool(int firstId, int count, int growBy)
        {
            _firstId = firstId;
            _nextId = firstId;
            _growBy = growBy;
            _Grow(count);
        }

        /// <summary>
        /// Returns -1 when every id is taken and the pool may not grow.
        /// </summary>
        public int Get()
        {
            if (_free.Count == 0)
            {
                _Grow(_growBy);
                if (_free.Count == 0)
                {
                    return -1;
                }
            }

            int lowest = 0;
            for (int i = 1; i < _free.Count; i++)
            {
                if (_free[i] < _free[lowest])
                {
                    lowest = i;
                }
            }
            int id = _free[lowest];
            _free.RemoveAt(lowest);
            return id;
        }

        /// <summary>
        /// An id that was never handed out, or is already free, is ignored.
        /// </summary>
        public void Release(int id)
        {
            if (id >= _firstId && id < _nextId && !_free.Contains(id))
            {
                _free.Add(id);
            }
        }

        private void _Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _free.Add(_nextId++);
            }
        }
    }
}
