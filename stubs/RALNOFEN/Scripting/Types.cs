// Working replacement of the RALNOFEN tools library: script value types, conversions and the typed variable store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RALNOFEN.Scripting.Types
{
    public static class ScriptTypes
    {
        public static readonly Dictionary<string, Type> Primitives = new Dictionary<string, Type>
        {
            { "void", typeof(void) },
            { "bool", typeof(bool) },
            { "int", typeof(int) },
            { "double", typeof(double) },
            { "string", typeof(string) }
        };

        public static bool IsNumeric(Type type)
        {
            return type == typeof(int) || type == typeof(double);
        }

        public static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static Type ElementType(Type listType)
        {
            return listType.GetGenericArguments()[0];
        }

        public static string Name(Type type)
        {
            if (type == null)
            {
                return "null";
            }
            foreach (KeyValuePair<string, Type> pair in Primitives)
            {
                if (pair.Value == type)
                {
                    return pair.Key;
                }
            }
            if (IsList(type))
            {
                return "List<" + Name(ElementType(type)) + ">";
            }
            return type.Name;
        }

        public static object DefaultValue(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (IsList(type))
            {
                return Activator.CreateInstance(type);
            }
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    public class TypedVariableMap
    {
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public IEnumerable<string> Keys => values.Keys;

        public bool Contains(string key)
        {
            return key != null && values.ContainsKey(key);
        }

        public Type GetValueType(string key)
        {
            return types[key];
        }

        public object Get(string key)
        {
            return values[key];
        }

        public void Set(string key, Type type, object value)
        {
            types[key] = type;
            values[key] = value;
        }

        public void Remove(string key)
        {
            types.Remove(key);
            values.Remove(key);
        }
    }
}

namespace RALNOFEN.Scripting.Values
{
    using RALNOFEN.Scripting.Types;

    public static class ValueConversion
    {
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return ToText(value);
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long))
            {
                if (value is IConvertible && !(value is string) && !(value is bool))
                {
                    double d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (type == typeof(int))
                    {
                        return (int)d;
                    }
                    return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                }
                if (value is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                {
                    return ConvertTo(parsed, type);
                }
            }
            if (type == typeof(bool) && value is string text && bool.TryParse(text, out bool b))
            {
                return b;
            }
            if (ScriptTypes.IsList(type) && value is IEnumerable items && !(value is string))
            {
                IList list = (IList)Activator.CreateInstance(type);
                Type elementType = ScriptTypes.ElementType(type);
                foreach (object item in items)
                {
                    list.Add(ConvertTo(item, elementType));
                }
                return list;
            }
            throw new ScriptRuntimeException("Cannot convert " + ToText(value) + " (" + ScriptTypes.Name(value.GetType()) + ") to " + ScriptTypes.Name(type));
        }

        public static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case bool b:
                    return b ? "true" : "false";
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString(CultureInfo.InvariantCulture);
                case string s:
                    return s;
                case IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>().Select(ToText)) + "]";
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
