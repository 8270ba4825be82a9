using System.Collections.Generic;

namespace TalviNix.Serialization
{
    /// <summary>
    /// A BSON document: named values, written in the order they were added.
    /// </summary>
    public class BSONObject : BSONValue
    {
        private Dictionary<string, BSONValue> _map = new Dictionary<string, BSONValue>();
        private List<string> _keys = new List<string>();

        public BSONObject() : base(ValueType.Object)
        {
        }

        /// <summary>
        /// Reading a missing key throws; setting one adds it.
        /// </summary>
        public BSONValue this[string key]
        {
            get
            {
                return _map[key];
            }
            set
            {
                if (!_map.ContainsKey(key))
                {
                    _keys.Add(key);
                }
                _map[key] = value;
            }
        }

        public ICollection<string> Keys
        {
            get { return _keys; }
        }

        public bool ContainsKey(string key)
        {
            return _map.ContainsKey(key);
        }

        public bool TryGetValue(string key, out BSONValue value)
        {
            return _map.TryGetValue(key, out value);
        }

        /// <summary>
        /// Throws if the key is already there.
        /// </summary>
        public void Add(string key, BSONValue value)
        {
            _map.Add(key, value);
            _keys.Add(key);
        }
    }
}
