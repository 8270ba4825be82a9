// Stand-in for UdpKit's Map: the read-only dictionary the session list arrives in.
using System.Collections;
using System.Collections.Generic;

namespace UdpKit
{
    public class Map<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly Dictionary<TKey, TValue> _items;

        internal Map(Dictionary<TKey, TValue> items)
        {
            _items = items;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
