// Working replacement of the LightJson library: JsonObject (keys kept in insertion order) and JsonArray.
using System.Collections;
using System.Collections.Generic;

namespace LightJson
{
    public class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>
    {
        /// <summary>
        /// LightJson itself keeps properties in a Dictionary, so its key order is not defined. This
        /// stub keeps insertion order, and Rename leaves the renamed key where the old one stood.
        /// </summary>
        private readonly OrderedDictionary<string, JsonValue> properties = new OrderedDictionary<string, JsonValue>();

        public int Count => properties.Count;
        public IEnumerable<string> Keys => properties.Keys;
        public IEnumerable<JsonValue> Values => properties.Values;

        public JsonValue this[string key]
        {
            get => properties.TryGetValue(key, out JsonValue value) ? value : JsonValue.Null;
            set => properties[key] = value;
        }

        public JsonValue Get(string key, JsonValue defaultValue)
        {
            return properties.TryGetValue(key, out JsonValue value) ? value : defaultValue;
        }

        public JsonObject Add(string key)
        {
            return Add(key, JsonValue.Null);
        }

        public JsonObject Add(string key, JsonValue value)
        {
            properties.Add(key, value);
            return this;
        }

        public bool Remove(string key)
        {
            return properties.Remove(key);
        }

        public JsonObject Clear()
        {
            properties.Clear();
            return this;
        }

        /// <summary>
        /// For example, with keys a, b, c, Rename(c, a) takes c's value out at index 2. It then
        /// drops the earlier a at index 0, which moves the insert index to 1. The result is b, then
        /// a holding c's value.
        /// </summary>
        public JsonObject Rename(string oldKey, string newKey)
        {
            int index = properties.IndexOf(oldKey);
            if (index >= 0 && oldKey != newKey)
            {
                JsonValue value = properties.GetAt(index).Value;
                properties.RemoveAt(index);
                int existing = properties.IndexOf(newKey);
                if (existing >= 0)
                {
                    properties.RemoveAt(existing);
                    index -= existing < index ? 1 : 0;
                }
                properties.Insert(index, newKey, value);
            }
            return this;
        }

        public bool ContainsKey(string key)
        {
            return properties.ContainsKey(key);
        }

        public bool TryGetValue(string key, out JsonValue value)
        {
            return properties.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool pretty)
        {
            return new JsonValue(this).ToString(pretty);
        }
    }

    public class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items = new List<JsonValue>();

        public JsonArray()
        {
        }

        public JsonArray(params JsonValue[] values)
        {
            items.AddRange(values);
        }

        public int Count => items.Count;

        public JsonValue this[int index]
        {
            get => index >= 0 && index < items.Count ? items[index] : JsonValue.Null;
            set => items[index] = value;
        }

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public JsonArray Insert(int index, JsonValue value)
        {
            items.Insert(index, value);
            return this;
        }

        public JsonArray Remove(int index)
        {
            items.RemoveAt(index);
            return this;
        }

        public JsonArray RemoveAt(int index)
        {
            return Remove(index);
        }

        public JsonArray Clear()
        {
            items.Clear();
            return this;
        }

        public bool Contains(JsonValue value)
        {
            return items.Contains(value);
        }

        public int IndexOf(JsonValue value)
        {
            return items.IndexOf(value);
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool pretty)
        {
            return new JsonValue(this).ToString(pretty);
        }
    }
}
