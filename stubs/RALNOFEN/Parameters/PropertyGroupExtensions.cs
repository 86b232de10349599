// Working replacement of the RALNOFEN tools library: walking, building, cloning and (de)serializing property group trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LightJson;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters
{
    public static class PropertyGroupExtensions
    {
        public const string TypeKey = "Type";
        public const string KeysKey = "Keys";

        // Groups whose values are set (by InitializeProperties, Deserialize or an earlier build): a build leaves their values as they are
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IPropertyGroup, object> initialized =
            new System.Runtime.CompilerServices.ConditionalWeakTable<IPropertyGroup, object>();

        private static void MarkInitialized(IPropertyGroup group) => initialized.AddOrUpdate(group, KeysKey);

        #region Tree

        public static IEnumerable<IPropertyGroup> GetChildren(this IPropertyGroup group)
        {
            foreach (SlotBinding slot in GroupLayout.Get(group.GetType()).slots)
            {
                object value = slot.property.GetValue(group);
                if (slot.isList)
                {
                    if (value is IEnumerable items)
                    {
                        foreach (IPropertyGroup item in items.OfType<IPropertyGroup>().ToList())
                        {
                            yield return item;
                        }
                    }
                }
                else if (value is IPropertyGroup child)
                {
                    yield return child;
                }
            }
        }

        //The group and all its descendants, parents before children
        public static IEnumerable<IPropertyGroup> GetTree(this IPropertyGroup group)
        {
            yield return group;
            foreach (IPropertyGroup child in group.GetChildren())
            {
                foreach (IPropertyGroup descendant in child.GetTree())
                {
                    yield return descendant;
                }
            }
        }

        public static IEnumerable<T> GetAll<T>(this IPropertyGroup group)
        {
            return group.GetTree().OfType<T>();
        }

        public static string GetSelectionTitle(this IPropertyGroup group)
        {
            return GroupLayout.ChoiceTitle(group.GetType());
        }

        public static string GetGroupPath(this IPropertyGroup group, bool includeSelf = true)
        {
            var names = new List<string>();
            IPropertyGroup child = group;
            IPropertyGroup parent = group.GetParent();
            while (child != null)
            {
                if (includeSelf || child != group)
                {
                    names.Add(SlotName(parent, child));
                }
                child = parent;
                parent = parent?.GetParent();
            }
            names.Reverse();
            return string.Join("/", names.Where(x => !string.IsNullOrEmpty(x)));
        }

        private static string SlotName(IPropertyGroup parent, IPropertyGroup child)
        {
            if (parent == null)
            {
                return GroupLayout.ChoiceTitle(child.GetType());
            }
            foreach (SlotBinding slot in GroupLayout.Get(parent.GetType()).slots)
            {
                object value = slot.property.GetValue(parent);
                if (ReferenceEquals(value, child))
                {
                    return slot.title;
                }
                if (slot.isList && value is IList list && list.Contains(child))
                {
                    string itemTitle = child.ItemTitle;
                    return slot.title + "[" + (string.IsNullOrEmpty(itemTitle) ? list.IndexOf(child).ToString() : itemTitle) + "]";
                }
            }
            return GroupLayout.ChoiceTitle(child.GetType());
        }

        public static void InitiatePhase(this IPropertyGroup group, GenerationPhase phase)
        {
            foreach (StimulusPropertyGroup node in group.GetAll<StimulusPropertyGroup>().ToList())
            {
                node.InitiatePhase(phase);
            }
        }

        public static void InitializeRandomizers(this IPropertyGroup group, Func<Random> randomizerGetter)
        {
            foreach (IRandomizer randomizer in group.GetAll<IRandomizer>())
            {
                randomizer.AssignRandomizer(randomizerGetter);
            }
        }

        #endregion

        #region Building

        //Every displayed value to its default and every slot to its first choice
        public static void InitializeProperties(this IPropertyGroup group)
        {
            MarkInitialized(group);
            GroupLayout layout = GroupLayout.Get(group.GetType());
            foreach (FieldBinding field in layout.fields)
            {
                SetField(group, field, field.display.DefaultValue);
            }
            foreach (SlotBinding slot in layout.slots)
            {
                if (slot.isList)
                {
                    slot.property.SetValue(group, Activator.CreateInstance(ListType(slot)));
                }
                else
                {
                    slot.property.SetValue(group, CreateDefault(slot, group));
                }
            }
        }

        //Fills only what is still unset: the values of a group not yet initialized (null strings and default values), null slots and lists
        public static void BuildPartialPropertyGroup(this IPropertyGroup group)
        {
            GroupLayout layout = GroupLayout.Get(group.GetType());
            bool fillValues = !initialized.TryGetValue(group, out _);
            MarkInitialized(group);
            foreach (FieldBinding field in fillValues ? layout.fields : Enumerable.Empty<FieldBinding>())
            {
                object current = field.property.GetValue(group);
                Type type = field.ValueType;
                object blank = type.IsValueType ? Activator.CreateInstance(type) : null;
                if (Equals(current, blank))
                {
                    SetField(group, field, field.display.DefaultValue);
                }
            }
            foreach (SlotBinding slot in layout.slots)
            {
                object value = slot.property.GetValue(group);
                if (slot.isList)
                {
                    if (value == null)
                    {
                        slot.property.SetValue(group, Activator.CreateInstance(ListType(slot)));
                    }
                    else
                    {
                        foreach (IPropertyGroup item in ((IEnumerable)value).OfType<IPropertyGroup>())
                        {
                            item.SetParent(group);
                            item.BuildPartialPropertyGroup();
                        }
                    }
                }
                else if (value == null)
                {
                    slot.property.SetValue(group, CreateDefault(slot, group));
                }
                else
                {
                    ((IPropertyGroup)value).SetParent(group);
                    ((IPropertyGroup)value).BuildPartialPropertyGroup();
                }
            }
        }

        public static IPropertyGroup CreateDefault(SlotBinding slot, IPropertyGroup parent)
        {
            Type type = slot.choices.FirstOrDefault();
            return type == null ? null : CreateGroup(type, parent);
        }

        public static IPropertyGroup CreateGroup(Type type, IPropertyGroup parent)
        {
            var child = (IPropertyGroup)Activator.CreateInstance(type);
            child.SetParent(parent);
            child.InitializeProperties();
            return child;
        }

        private static Type ListType(SlotBinding slot)
        {
            Type type = slot.property.PropertyType;
            return type.IsInterface || type.IsAbstract ? typeof(List<>).MakeGenericType(slot.elementType) : type;
        }

        public static void SetField(IPropertyGroup group, FieldBinding field, object value)
        {
            field.property.SetValue(group, ConvertValue(value, field.ValueType));
        }

        public static object ConvertValue(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is Enum)
            {
                value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region JSON

        public static JsonObject Serialize(this IPropertyGroup group)
        {
            var data = new JsonObject();
            data.Add(TypeKey, GroupLayout.ChoiceKey(group.GetType()));
            GroupLayout layout = GroupLayout.Get(group.GetType());
            if (!string.IsNullOrEmpty(group.ItemTitle) || layout.itemTitle != null)
            {
                data.Add(layout.itemTitleKey, group.ItemTitle ?? "");
            }
            var keys = new JsonObject();
            foreach (FieldBinding field in layout.fields)
            {
                data[field.Key] = ToJson(field.property.GetValue(group));
                if (field.keyProperty != null && field.keyProperty.GetValue(group) is string key && !string.IsNullOrEmpty(key))
                {
                    keys.Add(field.Key, key);
                }
            }
            if (keys.Count > 0)
            {
                data.Add(KeysKey, keys);
            }
            foreach (SlotBinding slot in layout.slots)
            {
                object value = slot.property.GetValue(group);
                if (slot.isList)
                {
                    var array = new JsonArray();
                    if (value is IEnumerable items)
                    {
                        foreach (IPropertyGroup item in items.OfType<IPropertyGroup>())
                        {
                            array.Add(item.Serialize());
                        }
                    }
                    data[slot.key] = array;
                }
                else
                {
                    data[slot.key] = value is IPropertyGroup child ? child.Serialize() : JsonValue.Null;
                }
            }
            return data;
        }

        //Reads the values and children of an existing group; missing entries take their defaults
        public static void Deserialize(this IPropertyGroup group, JsonObject data)
        {
            MarkInitialized(group);
            GroupLayout layout = GroupLayout.Get(group.GetType());
            if (data.ContainsKey(layout.itemTitleKey) && data[layout.itemTitleKey].IsString)
            {
                group.ItemTitle = data[layout.itemTitleKey].AsString;
            }
            JsonObject keys = data.ContainsKey(KeysKey) ? data[KeysKey].AsJsonObject : null;
            foreach (FieldBinding field in layout.fields)
            {
                if (data.ContainsKey(field.Key) && !data[field.Key].IsNull)
                {
                    SetField(group, field, FromJson(data[field.Key], field.ValueType));
                }
                else
                {
                    SetField(group, field, field.display.DefaultValue);
                }
                if (field.keyProperty != null)
                {
                    string key = keys != null && keys.ContainsKey(field.Key) ? keys[field.Key].AsString : "";
                    field.keyProperty.SetValue(group, key ?? "");
                }
            }
            foreach (SlotBinding slot in layout.slots)
            {
                JsonValue value = data.ContainsKey(slot.key) ? data[slot.key] : JsonValue.Null;
                if (slot.isList)
                {
                    var list = (IList)Activator.CreateInstance(ListType(slot));
                    slot.property.SetValue(group, list);
                    if (value.IsJsonArray)
                    {
                        foreach (JsonValue item in value.AsJsonArray)
                        {
                            IPropertyGroup child = ReadChild(slot, group, item.AsJsonObject);
                            if (child != null)
                            {
                                list.Add(child);
                            }
                        }
                    }
                }
                else
                {
                    IPropertyGroup child = value.IsJsonObject ? ReadChild(slot, group, value.AsJsonObject) : null;
                    slot.property.SetValue(group, child ?? CreateDefault(slot, group));
                }
            }
        }

        private static IPropertyGroup ReadChild(SlotBinding slot, IPropertyGroup parent, JsonObject data)
        {
            if (data == null)
            {
                return null;
            }
            string typeName = data.ContainsKey(TypeKey) ? data[TypeKey].AsString : null;
            Type type = typeName == null ? slot.choices.FirstOrDefault() : GroupLayout.FindChoice(slot.choices, typeName);
            if (type == null)
            {
                throw new ParameterizedCompositionException($"Unknown {slot.title} type: \"{typeName}\"", parent.GetGroupPath());
            }
            var child = (IPropertyGroup)Activator.CreateInstance(type);
            child.SetParent(parent);
            child.Deserialize(data);
            return child;
        }

        public static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return JsonValue.Null;
                case Enum e:
                    return Convert.ToInt32(e, CultureInfo.InvariantCulture);
                case bool b:
                    return b;
                case string s:
                    return s;
                case int i:
                    return i;
                case long l:
                    return (double)l;
                case float f:
                    return (double)f;
                case double d:
                    return d;
                case IEnumerable items:
                    var array = new JsonArray();
                    foreach (object item in items)
                    {
                        array.Add(ToJson(item));
                    }
                    return array;
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static object FromJson(JsonValue value, Type type)
        {
            if (type == typeof(string))
            {
                return value.IsString ? value.AsString : value.IsNull ? "" : value.ToString();
            }
            if (type == typeof(bool))
            {
                return value.AsBoolean;
            }
            if (type.IsEnum)
            {
                return value.IsString ? Enum.Parse(type, value.AsString, true) : Enum.ToObject(type, value.AsInteger);
            }
            if (value.IsJsonArray && type.IsGenericType && typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                foreach (JsonValue item in value.AsJsonArray)
                {
                    list.Add(FromJson(item, element));
                }
                return list;
            }
            if (value.IsString)
            {
                return ConvertValue(value.AsString, type);
            }
            return ConvertValue(value.AsNumber, type);
        }

        //A copy of a list item with no parent
        public static IPropertyGroup CloneOrphanListItem(this IPropertyGroup item, PropertyInfo listProperty)
        {
            JsonObject data = item.Serialize();
            var slot = new SlotBinding
            {
                property = listProperty,
                key = listProperty.Name,
                title = listProperty.Name,
                isList = true,
                elementType = listProperty.PropertyType.IsGenericType ? listProperty.PropertyType.GetGenericArguments()[0] : item.GetType(),
            };
            slot.choices = GroupLayout.Choices(slot.elementType, listProperty.GetCustomAttribute<AppendAdditionAttribute>()?.types);
            IPropertyGroup clone = ReadChild(slot, null, data);
            clone.SetParent(null);
            return clone;
        }

        //Reads an item from its JSON and appends it to the group's list
        public static IPropertyGroup DeserializeListItem(this IPropertyGroup group, PropertyInfo listProperty, IList list, JsonObject data)
        {
            SlotBinding slot = GroupLayout.Get(group.GetType()).slots.FirstOrDefault(s => s.property.Name == listProperty.Name);
            IPropertyGroup item = ReadChild(slot, group, data);
            list.Add(item);
            return item;
        }

        public static IPropertyGroup Clone(this IPropertyGroup group, IPropertyGroup parent = null)
        {
            var clone = (IPropertyGroup)Activator.CreateInstance(group.GetType());
            clone.SetParent(parent ?? group.GetParent());
            clone.Deserialize(group.Serialize());
            return clone;
        }

        #endregion

        #region Script keys

        //The script variables the tree reads: each non-empty input key with its value's type
        public static List<KeyInfo> GetKeyInfos(this IPropertyGroup group)
        {
            var infos = new List<KeyInfo>();
            foreach (IPropertyGroup node in group.GetTree())
            {
                foreach (FieldBinding field in GroupLayout.Get(node.GetType()).fields)
                {
                    if (field.keyProperty?.GetValue(node) is string key && !string.IsNullOrEmpty(key))
                    {
                        infos.Add(new KeyInfo(key, field.ValueType));
                    }
                }
            }
            return infos;
        }

        //The script variables the tree writes: each non-empty output key with its output value's type
        public static List<KeyInfo> GetOutputKeyInfos(this IPropertyGroup group)
        {
            var infos = new List<KeyInfo>();
            foreach (IPropertyGroup node in group.GetTree())
            {
                foreach ((string key, PropertyInfo keyProperty, PropertyInfo output) in OutputBindings(node.GetType()))
                {
                    if (keyProperty.GetValue(node) is string variable && !string.IsNullOrEmpty(variable))
                    {
                        infos.Add(new KeyInfo(variable, output?.PropertyType ?? typeof(string)));
                    }
                }
            }
            return infos;
        }

        private static IEnumerable<(string, PropertyInfo, PropertyInfo)> OutputBindings(Type type)
        {
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (PropertyInfo property in properties)
            {
                var attribute = property.GetCustomAttribute<DisplayOutputFieldKeyAttribute>();
                if (attribute != null)
                {
                    yield return (attribute.key, property,
                        properties.FirstOrDefault(p => p.GetCustomAttribute<OutputFieldAttribute>()?.key == attribute.key));
                }
            }
        }

        //Values whose input key names a script variable are read from the battery's variables
        public static void InitializeParameters(this IPropertyGroup group, GlobalRuntimeContext context)
        {
            foreach (IPropertyGroup node in group.GetTree())
            {
                foreach (FieldBinding field in GroupLayout.Get(node.GetType()).fields)
                {
                    if (field.keyProperty?.GetValue(node) is string key && !string.IsNullOrEmpty(key))
                    {
                        if (!context.VariableExists(key))
                        {
                            throw new KeyMismatchException(key, node.GetGroupPath(), field.ValueType, null,
                                $"Variable \"{key}\" is not set");
                        }
                        SetField(node, field, context.GetRawValue(key));
                    }
                }
            }
        }

        //Output values are written to the battery's variables named by their output keys
        public static void PopulateScriptContextOutputs(this IPropertyGroup group, GlobalRuntimeContext context)
        {
            foreach (IPropertyGroup node in group.GetTree())
            {
                foreach ((string key, PropertyInfo keyProperty, PropertyInfo output) in OutputBindings(node.GetType()))
                {
                    if (output != null && keyProperty.GetValue(node) is string variable && !string.IsNullOrEmpty(variable))
                    {
                        context.AddOrSetValue(variable, output.PropertyType, output.GetValue(node));
                    }
                }
            }
        }

        #endregion
    }
}
