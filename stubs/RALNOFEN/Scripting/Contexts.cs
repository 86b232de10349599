// Working replacement of the RALNOFEN tools library: the battery's global variables, a script's run-time state,
// the battery report and the container that collects a battery's unsatisfied variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.Reports;
using RALNOFEN.Scripting.Types;
using RALNOFEN.Scripting.Values;

namespace RALNOFEN.Scripting
{
    public class GlobalRuntimeContext
    {
        public ReportElement batteryReport;
        private readonly TypedVariableMap variables = new TypedVariableMap();

        public IEnumerable<string> Keys => variables.Keys;

        public bool VariableExists(string key)
        {
            return variables.Contains(key);
        }

        public Type GetValueType(string key)
        {
            Check(key);
            return variables.GetValueType(key);
        }

        public object GetRawValue(string key)
        {
            Check(key);
            return variables.Get(key);
        }

        public T GetExistingValue<T>(string key)
        {
            Check(key);
            return (T)ValueConversion.ConvertTo(variables.Get(key), typeof(T));
        }

        public void SetExistingValue<T>(string key, T value)
        {
            Check(key);
            Type type = variables.GetValueType(key);
            AddOrSetValue(key, type, ValueConversion.ConvertTo(value, type));
        }

        public void AddOrSetValue(string key, Type type, object value)
        {
            variables.Set(key, type, value);
            batteryReport?.Record(key, ToJson(value));
        }

        public JsonObject Serialize()
        {
            JsonObject json = new JsonObject();
            foreach (string key in variables.Keys)
            {
                json.Add(key, ToJson(variables.Get(key)));
            }
            return json;
        }

        public static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return JsonValue.Null;
                case bool b:
                    return b;
                case string s:
                    return s;
                case int i:
                    return i;
                case double d:
                    return d;
                case float f:
                    return (double)f;
                case IEnumerable items:
                    JsonArray array = new JsonArray();
                    foreach (object item in items)
                    {
                        array.Add(ToJson(item));
                    }
                    return array;
                default:
                    return ValueConversion.ToText(value);
            }
        }

        private void Check(string key)
        {
            if (!variables.Contains(key))
            {
                throw new ScriptRuntimeException("Global variable '" + key + "' does not exist");
            }
        }
    }

    //One script's state while it runs against a battery: the battery's globals and the script's own variables
    public class ScriptRuntimeContext
    {
        public readonly GlobalRuntimeContext Global;
        public readonly Script script;
        public readonly TypedVariableMap scriptVariables = new TypedVariableMap();

        public ScriptRuntimeContext(GlobalRuntimeContext global, Script script)
        {
            Global = global ?? new GlobalRuntimeContext();
            this.script = script;
            script.Initialize(this);
        }
    }
}

namespace RALNOFEN.Parameters
{
    using RALNOFEN.Scripting;

    //Collects, over a battery's stages in reverse, the variables that no earlier stage provides and every variable's type
    public class InputRectificationContainer
    {
        public readonly List<string> unsatisfiedVariables = new List<string>();
        public readonly Dictionary<string, KeyInfo> typeMapping = new Dictionary<string, KeyInfo>();
    }
}

namespace RALNOFEN.Reports
{
    //The record of a battery run: the battery variables set while it ran, written to the data folder when changed
    public class ReportElement
    {
        public readonly string userName;
        public readonly string batteryName;
        public readonly DateTime startTime;
        private readonly Dictionary<string, JsonValue> values = new Dictionary<string, JsonValue>();
        private bool dirty;

        public ReportElement(string userName, string batteryName, DateTime startTime)
        {
            this.userName = string.IsNullOrEmpty(userName) ? "Unknown" : userName;
            this.batteryName = string.IsNullOrEmpty(batteryName) ? "Battery" : batteryName;
            this.startTime = startTime;
        }

        public string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "BatteryReports", Clean(userName),
            Clean(batteryName) + "_" + startTime.ToString("yyyyMMdd_HHmmss") + ".json");

        public void Record(string key, JsonValue value)
        {
            values[key] = value;
            dirty = true;
        }

        public JsonObject ToJson()
        {
            JsonObject variables = new JsonObject();
            foreach (KeyValuePair<string, JsonValue> pair in values)
            {
                variables.Add(pair.Key, pair.Value);
            }
            JsonObject json = new JsonObject();
            json.Add("User", userName);
            json.Add("Battery", batteryName);
            json.Add("Start", startTime.ToString("o"));
            json.Add("Variables", variables);
            return json;
        }

        public void SaveIfNecessary()
        {
            if (!dirty)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, ToJson().ToString());
            dirty = false;
        }

        private static string Clean(string name)
        {
            return new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        }
    }
}
