// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    // JSON array. Elements may be null (JSON null).
    public class JArray : JValue, IEnumerable<JValue>
    {
        readonly List<JValue> _items;

        public JArray() : base(JValueType.Array)
        {
            _items = new List<JValue>();
        }

        public JArray(int capacity) : base(JValueType.Array)
        {
            _items = new List<JValue>(capacity < 0 ? 0 : capacity);
        }

        public new int Count
        {
            get { return _items.Count; }
        }

        public JValue this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public void Add(JValue value)
        {
            _items.Add(value);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public IEnumerator<JValue> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
