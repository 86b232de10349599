// Working replacement of the RALNOFEN tools library: time stamps and enum helpers.
using System;
using System.Collections.Generic;
using LightJson;

namespace RALNOFEN.Utility
{
    public static class Epoch
    {
        // Milliseconds since 1970-01-01 UTC.
        public static double Time => (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds;

        public static DateTime ToDateTime(double time) => DateTime.UnixEpoch.AddMilliseconds(time);
    }

    public static class EnumUtility
    {
        // The names and values of an enum as a JSON object: name -> value, or value -> name when byValue.
        public static JsonObject ToJsonObject<T>(string prefix = "", bool byValue = false) where T : struct, Enum
        {
            JsonObject json = new JsonObject();
            foreach (T value in Enum.GetValues<T>())
            {
                string name = prefix + value;
                int number = Convert.ToInt32(value);
                if (byValue)
                {
                    json[number.ToString()] = name;
                }
                else
                {
                    json[name] = number;
                }
            }
            return json;
        }
    }

    public static class JsonCollectionExtensions
    {
        public static JsonArray ToJsonArray<T>(this IEnumerable<T> items, Func<T, JsonValue> selector)
        {
            JsonArray array = new JsonArray();
            foreach (T item in items)
            {
                array.Add(selector(item));
            }
            return array;
        }
    }
}
