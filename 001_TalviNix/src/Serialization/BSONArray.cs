using System.Collections.Generic;

namespace TalviNix.Serialization
{
    /// <summary>
    /// A BSON array: stored as a document whose keys are the indices "0", "1", ...
    /// </summary>
    public class BSONArray : BSONValue
    {
        private List<BSONValue> _items = new List<BSONValue>();

        public BSONArray() : base(ValueType.Array)
        {
        }

        public BSONValue this[int index]
        {
            get { return _items[index]; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(BSONValue value)
        {
            _items.Add(value);
        }
    }
}
