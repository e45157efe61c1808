// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    // JSON object; keeps insertion order. Values may be null (JSON null).
    public class JObject : JValue, IEnumerable<KeyValuePair<string, JValue>>
    {
        readonly OrderedDictionary<string, JValue> _items;

        public JObject() : base(JValueType.Object)
        {
            _items = new OrderedDictionary<string, JValue>();
        }

        public JObject(int capacity) : base(JValueType.Object)
        {
            _items = new OrderedDictionary<string, JValue>(capacity < 0 ? 0 : capacity);
        }

        public new int Count
        {
            get { return _items.Count; }
        }

        // Missing key gives null; setting an existing key keeps its position.
        public override JValue this[string key]
        {
            get
            {
                JValue value;
                return key != null && _items.TryGetValue(key, out value) ? value : null;
            }
            set { _items[key] = value; }
        }

        // Sets the key (a repeated key replaces the earlier value).
        public void Add(string key, JValue value)
        {
            _items[key] = value;
        }

        public bool Remove(string key)
        {
            return _items.Remove(key);
        }

        public bool ContainsKey(string key)
        {
            return _items.ContainsKey(key);
        }

        public bool TryGetValue(string key, out JValue value)
        {
            return _items.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, JValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
