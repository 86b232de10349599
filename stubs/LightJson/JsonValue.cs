// Working replacement of the LightJson library: JsonValue, one JSON value of any type.
using System;
using System.Globalization;
using LightJson.Serialization;

namespace LightJson
{
    public enum JsonValueType
    {
        Null,
        Boolean,
        Number,
        String,
        Object,
        Array
    }

    public struct JsonValue : IEquatable<JsonValue>
    {
        private readonly JsonValueType type;
        private readonly double value;
        private readonly object reference;

        public static readonly JsonValue Null = default;

        public JsonValue(bool? value)
        {
            type = value.HasValue ? JsonValueType.Boolean : JsonValueType.Null;
            this.value = value == true ? 1 : 0;
            reference = null;
        }

        public JsonValue(double? value)
        {
            type = value.HasValue ? JsonValueType.Number : JsonValueType.Null;
            this.value = value ?? 0;
            reference = null;
        }

        public JsonValue(int? value) : this((double?)value)
        {
        }

        public JsonValue(string value)
        {
            type = value != null ? JsonValueType.String : JsonValueType.Null;
            this.value = 0;
            reference = value;
        }

        public JsonValue(DateTime? value) : this(value?.ToString("o", CultureInfo.InvariantCulture))
        {
        }

        public JsonValue(JsonObject value)
        {
            type = value != null ? JsonValueType.Object : JsonValueType.Null;
            this.value = 0;
            reference = value;
        }

        public JsonValue(JsonArray value)
        {
            type = value != null ? JsonValueType.Array : JsonValueType.Null;
            this.value = 0;
            reference = value;
        }

        public JsonValueType Type => type;
        public bool IsNull => type == JsonValueType.Null;
        public bool IsBoolean => type == JsonValueType.Boolean;
        public bool IsNumber => type == JsonValueType.Number;
        public bool IsInteger => type == JsonValueType.Number && value == Math.Floor(value) && value >= int.MinValue && value <= int.MaxValue;
        public bool IsString => type == JsonValueType.String;
        public bool IsJsonObject => type == JsonValueType.Object;
        public bool IsJsonArray => type == JsonValueType.Array;
        public bool IsDateTime => AsDateTime.HasValue;

        public bool AsBoolean
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                    case JsonValueType.Number:
                        return value != 0;
                    case JsonValueType.String:
                        return ((string)reference).Length > 0;
                    case JsonValueType.Object:
                    case JsonValueType.Array:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public double AsNumber
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                    case JsonValueType.Number:
                        return value;
                    case JsonValueType.String:
                        return double.TryParse((string)reference, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0;
                    default:
                        return 0;
                }
            }
        }

        public int AsInteger
        {
            get
            {
                double number = AsNumber;
                if (number >= int.MaxValue)
                {
                    return int.MaxValue;
                }
                if (number <= int.MinValue)
                {
                    return int.MinValue;
                }
                return (int)number;
            }
        }

        public string AsString
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                        return value != 0 ? "true" : "false";
                    case JsonValueType.Number:
                        return JsonWriter.FormatNumber(value);
                    case JsonValueType.String:
                        return (string)reference;
                    default:
                        return null;
                }
            }
        }

        public JsonObject AsJsonObject => reference as JsonObject;
        public JsonArray AsJsonArray => reference as JsonArray;

        public DateTime? AsDateTime
        {
            get
            {
                if (type == JsonValueType.String && DateTime.TryParse((string)reference, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date))
                {
                    return date;
                }
                return null;
            }
        }

        public object AsObject
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                        return value != 0;
                    case JsonValueType.Number:
                        return value;
                    default:
                        return reference;
                }
            }
        }

        public JsonValue this[string key]
        {
            get => ObjectOrThrow()[key];
            set => ObjectOrThrow()[key] = value;
        }

        public JsonValue this[int index]
        {
            get => ArrayOrThrow()[index];
            set => ArrayOrThrow()[index] = value;
        }

        private JsonObject ObjectOrThrow()
        {
            return AsJsonObject ?? throw new InvalidOperationException("This value does not represent a JsonObject.");
        }

        private JsonArray ArrayOrThrow()
        {
            return AsJsonArray ?? throw new InvalidOperationException("This value does not represent a JsonArray.");
        }

        public static JsonValue Parse(string text)
        {
            return JsonReader.Parse(text);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool pretty)
        {
            return new JsonWriter(pretty).Serialize(this);
        }

        public bool Equals(JsonValue other)
        {
            if (type != other.type)
            {
                return false;
            }
            switch (type)
            {
                case JsonValueType.Null:
                    return true;
                case JsonValueType.Boolean:
                case JsonValueType.Number:
                    return value.Equals(other.value);
                case JsonValueType.String:
                    return (string)reference == (string)other.reference;
                case JsonValueType.Object:
                {
                    JsonObject a = (JsonObject)reference;
                    JsonObject b = (JsonObject)other.reference;
                    if (ReferenceEquals(a, b))
                    {
                        return true;
                    }
                    if (a.Count != b.Count)
                    {
                        return false;
                    }
                    foreach (var pair in a)
                    {
                        if (!b.ContainsKey(pair.Key) || !pair.Value.Equals(b[pair.Key]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                default:
                {
                    JsonArray a = (JsonArray)reference;
                    JsonArray b = (JsonArray)other.reference;
                    if (ReferenceEquals(a, b))
                    {
                        return true;
                    }
                    if (a.Count != b.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < a.Count; i++)
                    {
                        if (!a[i].Equals(b[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        public override bool Equals(object obj)
        {
            return obj is JsonValue other && Equals(other);
        }

        public override int GetHashCode()
        {
            switch (type)
            {
                case JsonValueType.Boolean:
                case JsonValueType.Number:
                    return HashCode.Combine(type, value);
                case JsonValueType.String:
                    return HashCode.Combine(type, reference);
                case JsonValueType.Object:
                    return HashCode.Combine(type, ((JsonObject)reference).Count);
                case JsonValueType.Array:
                    return HashCode.Combine(type, ((JsonArray)reference).Count);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// == and != use the deep Equals above, which compares objects key by key and arrays item
        /// by item. In LightJson, == compares objects and arrays by reference, so two separately
        /// built but equal objects are equal here and not there.
        /// </summary>
        public static bool operator ==(JsonValue a, JsonValue b) => a.Equals(b);
        public static bool operator !=(JsonValue a, JsonValue b) => !a.Equals(b);

        public static implicit operator JsonValue(bool value) => new JsonValue(value);
        public static implicit operator JsonValue(bool? value) => new JsonValue(value);
        public static implicit operator JsonValue(int value) => new JsonValue(value);
        public static implicit operator JsonValue(int? value) => new JsonValue(value);
        public static implicit operator JsonValue(double value) => new JsonValue(value);
        public static implicit operator JsonValue(double? value) => new JsonValue(value);
        public static implicit operator JsonValue(string value) => new JsonValue(value);
        public static implicit operator JsonValue(DateTime? value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonObject value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonArray value) => new JsonValue(value);

        /// <summary>
        /// These casts go through the lenient As properties, so (int) of the string "12" gives 12,
        /// (bool) of any non-empty string gives true, and (string) of a number gives its text. In
        /// LightJson these casts give 0, false, NaN or null for a value not already of the cast's
        /// type.
        /// </summary>
        public static explicit operator bool(JsonValue value) => value.AsBoolean;
        public static explicit operator int(JsonValue value) => value.AsInteger;
        public static explicit operator double(JsonValue value) => value.AsNumber;
        public static explicit operator string(JsonValue value) => value.AsString;
        public static explicit operator DateTime(JsonValue value) => value.AsDateTime ?? DateTime.MinValue;
        public static implicit operator JsonObject(JsonValue value) => value.AsJsonObject;
        public static implicit operator JsonArray(JsonValue value) => value.AsJsonArray;
    }
}
