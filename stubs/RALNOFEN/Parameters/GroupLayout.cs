// Working replacement of the RALNOFEN tools library: what a property group class displays, found by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RALNOFEN.Parameters
{
    //One displayed value: its attribute, the property holding it and the property naming its script variable
    public class FieldBinding
    {
        public FieldDisplayAttribute display;
        public PropertyInfo property;
        public PropertyInfo keyProperty;
        public int order;

        public string Key => display.fieldName;

        public Type ValueType => property.PropertyType;
    }

    //One child slot: a single property group or a list of them
    public class SlotBinding
    {
        public PropertyInfo property;
        public string key;
        public string title;
        public bool isList;
        public Type elementType;
        public List<Type> choices;
        public int order;

        public bool IsReorderable => property.GetCustomAttribute<PropertyGroupListAttribute>()?.allowReordering ?? false;
    }

    public class GroupLayout
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly ConcurrentDictionary<Type, GroupLayout> layouts = new ConcurrentDictionary<Type, GroupLayout>();
        private static readonly ConcurrentDictionary<Type, List<Type>> implementations = new ConcurrentDictionary<Type, List<Type>>();

        public readonly Type type;
        public readonly List<FieldBinding> fields = new List<FieldBinding>();
        public readonly List<SlotBinding> slots = new List<SlotBinding>();
        public readonly PropertyInfo itemTitle;
        public readonly string itemTitleKey = "ItemTitle";
        public readonly List<PropertyInfo> outputKeyProperties = new List<PropertyInfo>();

        public static GroupLayout Get(Type type)
        {
            return layouts.GetOrAdd(type, t => new GroupLayout(t));
        }

        private GroupLayout(Type type)
        {
            this.type = type;
            PropertyInfo[] properties = AllProperties(type);

            int index = 0;
            var seen = new HashSet<string>();
            //Each class's own displays, then its bases' (reflection's inheritance drops a base's displays of an attribute
            //class that the derived class also uses, since only FieldDisplayAttribute itself allows several)
            IEnumerable<FieldDisplayAttribute> displays = Enumerable.Empty<FieldDisplayAttribute>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                displays = displays.Concat(t.GetCustomAttributes<FieldDisplayAttribute>(false));
            }
            foreach (FieldDisplayAttribute display in displays)
            {
                if (!seen.Add(display.fieldName))
                {
                    continue;
                }
                PropertyInfo property =
                    properties.FirstOrDefault(p => p.GetCustomAttribute<DisplayInputFieldAttribute>()?.key == display.fieldName) ??
                    properties.FirstOrDefault(p => p.GetCustomAttribute<DisplayOutputFieldKeyAttribute>()?.key == display.fieldName) ??
                    properties.FirstOrDefault(p => p.Name == display.fieldName && p.GetCustomAttribute<DisplayInputFieldKeyAttribute>() == null);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }
                fields.Add(new FieldBinding
                {
                    display = display,
                    property = property,
                    keyProperty = properties.FirstOrDefault(p => p.GetCustomAttribute<DisplayInputFieldKeyAttribute>()?.key == display.fieldName),
                    order = property.GetCustomAttribute<OverrideDefaultOrderingAttribute>()?.order ?? index
                });
                index++;
            }

            foreach (PropertyInfo property in properties)
            {
                if (property.GetIndexParameters().Length > 0 || !property.CanWrite || !property.CanRead)
                {
                    continue;
                }
                var list = property.GetCustomAttribute<PropertyGroupListAttribute>();
                if (list != null)
                {
                    Type element = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : typeof(IPropertyGroup);
                    slots.Add(new SlotBinding
                    {
                        property = property,
                        key = list.key,
                        title = list.key,
                        isList = true,
                        elementType = element,
                        choices = Choices(element, property.GetCustomAttribute<AppendAdditionAttribute>()?.types),
                        order = property.GetCustomAttribute<OverrideDefaultOrderingAttribute>()?.order ?? 500 + index++
                    });
                }
                else if (typeof(IPropertyGroup).IsAssignableFrom(property.PropertyType) ||
                    property.GetCustomAttribute<AppendSelectionAttribute>() != null)
                {
                    //A selection slot, also when its type is a plain interface that the property group choices implement
                    PropertyGroupTitleAttribute title = property.GetCustomAttribute<PropertyGroupTitleAttribute>() ??
                        property.PropertyType.GetCustomAttribute<PropertyGroupTitleAttribute>(true);
                    slots.Add(new SlotBinding
                    {
                        property = property,
                        key = title?.Key ?? property.Name,
                        title = title?.title ?? property.Name,
                        elementType = property.PropertyType,
                        choices = Choices(property.PropertyType, property.GetCustomAttribute<AppendSelectionAttribute>()?.types),
                        order = property.GetCustomAttribute<OverrideDefaultOrderingAttribute>()?.order ?? 500 + index++
                    });
                }
                else if (property.GetCustomAttribute<PropertyGroupItemTitleAttribute>() is PropertyGroupItemTitleAttribute itemAttribute)
                {
                    itemTitle = property;
                    itemTitleKey = itemAttribute.key;
                }
                else if (property.GetCustomAttribute<DisplayOutputFieldKeyAttribute>() != null)
                {
                    outputKeyProperties.Add(property);
                }
            }
            slots.Sort((a, b) => a.order.CompareTo(b.order));
        }

        public IEnumerable<object> DisplayOrder()
        {
            return fields.Cast<object>().Concat(slots)
                .OrderBy(x => x is FieldBinding f ? f.order : ((SlotBinding)x).order);
        }

        //Public and private properties of the class and its bases, most derived first, one per name
        private static PropertyInfo[] AllProperties(Type type)
        {
            var result = new List<PropertyInfo>();
            var names = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (PropertyInfo property in t.GetProperties(Instance | BindingFlags.DeclaredOnly))
                {
                    if (names.Add(property.Name))
                    {
                        result.Add(property);
                    }
                }
            }
            return result.ToArray();
        }

        public static List<Type> Choices(Type slotType, Type[] appended)
        {
            var result = new List<Type>();
            if (appended != null)
            {
                result.AddRange(appended.Where(t => t != null && !t.IsAbstract && slotType.IsAssignableFrom(t)));
            }
            if (result.Count == 0)
            {
                result.AddRange(Implementations(slotType));
            }
            return result;
        }

        //Concrete classes of the loaded assemblies that can fill the slot type, titled ones first
        public static List<Type> Implementations(Type slotType)
        {
            return implementations.GetOrAdd(slotType, t =>
            {
                var found = new List<Type>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(x => x != null).ToArray();
                    }
                    found.AddRange(types.Where(x => x.IsClass && !x.IsAbstract && !x.ContainsGenericParameters &&
                        t.IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null));
                }
                return found
                    .OrderBy(x => x.GetCustomAttribute<PropertyChoiceTitleAttribute>() == null)
                    .ThenBy(x => x.FullName, StringComparer.Ordinal)
                    .ToList();
            });
        }

        public static string ChoiceKey(Type type)
        {
            var title = type.GetCustomAttribute<PropertyChoiceTitleAttribute>();
            return title != null && !string.IsNullOrEmpty(title.Key) ? title.Key : type.Name;
        }

        public static string ChoiceTitle(Type type)
        {
            var title = type.GetCustomAttribute<PropertyChoiceTitleAttribute>();
            return title != null && !string.IsNullOrEmpty(title.title) ? title.title : type.Name;
        }

        public static Type FindChoice(IEnumerable<Type> choices, string key)
        {
            List<Type> list = choices.ToList();
            return list.FirstOrDefault(t => ChoiceKey(t) == key) ??
                list.FirstOrDefault(t => ChoiceTitle(t) == key) ??
                list.FirstOrDefault(t => t.Name == key || t.FullName == key);
        }
    }
}
