// Working replacement of the RALNOFEN tools library: the attributes that describe property groups and their editors.
using System;

namespace RALNOFEN.Parameters
{
    //How a choice of an interface slot is drawn in the editor
    public enum ChoiceRenderingModifier
    {
        Default = 0,
        Normal = 0,
        None,
        NONE = None,
        Plain,
        NoDropdown,
        Controlled
    }

    //Names the slot (interface, class or property) a property group fills; the serialization name keys it in JSON
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property, Inherited = true)]
    public class PropertyGroupTitleAttribute : Attribute
    {
        public readonly string title;
        public readonly string serializationName;

        public PropertyGroupTitleAttribute(string title, string serializationName = "")
        {
            this.title = title;
            this.serializationName = serializationName;
        }

        public string Key => string.IsNullOrEmpty(serializationName) ? title : serializationName;
    }

    //Names a concrete class as a choice; the serialization name is its "Type" in JSON
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PropertyChoiceTitleAttribute : Attribute
    {
        public readonly string title;
        public readonly string serializationName;
        public ChoiceRenderingModifier renderer;

        public PropertyChoiceTitleAttribute(string title, string serializationName = "",
            ChoiceRenderingModifier renderer = ChoiceRenderingModifier.Default)
        {
            this.title = title;
            this.serializationName = serializationName;
            this.renderer = renderer;
        }

        public string Key => string.IsNullOrEmpty(serializationName) ? title : serializationName;
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PropertyChoiceInfoAttribute : Attribute
    {
        public readonly string info;

        public PropertyChoiceInfoAttribute(string info)
        {
            this.info = info;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property)]
    public class PropertyGroupInfoAttribute : Attribute
    {
        public readonly string info;

        public PropertyGroupInfoAttribute(string info)
        {
            this.info = info;
        }
    }

    //Marks the string property that holds a list item's title
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupItemTitleAttribute : Attribute
    {
        public readonly string key;

        public PropertyGroupItemTitleAttribute(string key)
        {
            this.key = key;
        }
    }

    //Marks a List<T> property of property groups
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupListAttribute : Attribute
    {
        public readonly string key;
        public readonly bool allowReordering;

        public PropertyGroupListAttribute(string key, bool allowReordering = false)
        {
            this.key = key;
            this.allowReordering = allowReordering;
        }
    }

    //The concrete classes that may fill an interface slot, the first being the default
    [AttributeUsage(AttributeTargets.Property)]
    public class AppendSelectionAttribute : Attribute
    {
        public readonly Type[] types;

        public AppendSelectionAttribute(params Type[] types)
        {
            this.types = types;
        }
    }

    //The concrete classes that may be added to a list
    [AttributeUsage(AttributeTargets.Property)]
    public class AppendAdditionAttribute : Attribute
    {
        public readonly Type[] types;

        public AppendAdditionAttribute(params Type[] types)
        {
            this.types = types;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InitializeIfNullAttribute : Attribute
    {
    }

    //Binds a property to the displayed field of that key
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInputFieldAttribute : Attribute
    {
        public readonly string key;

        public DisplayInputFieldAttribute(string key)
        {
            this.key = key;
        }
    }

    //The string property naming the script variable that, when set, supplies the field of that key
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInputFieldKeyAttribute : Attribute
    {
        public readonly string key;

        public DisplayInputFieldKeyAttribute(string key)
        {
            this.key = key;
        }
    }

    //The string property naming the script variable that receives the output of that key
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayOutputFieldKeyAttribute : Attribute
    {
        public readonly string key;

        public DisplayOutputFieldKeyAttribute(string key)
        {
            this.key = key;
        }
    }

    //The property holding the output value of that key
    [AttributeUsage(AttributeTargets.Property)]
    public class OutputFieldAttribute : Attribute
    {
        public readonly string key;

        public OutputFieldAttribute(string key)
        {
            this.key = key;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OverrideDefaultOrderingAttribute : Attribute
    {
        public readonly int order;

        public OverrideDefaultOrderingAttribute(int order)
        {
            this.order = order;
        }
    }

    //A displayed, edited and serialized value of a property group
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
    public abstract class FieldDisplayAttribute : Attribute
    {
        public readonly string fieldName;
        public readonly string displayTitle;

        protected FieldDisplayAttribute(string fieldName, string displayTitle)
        {
            this.fieldName = fieldName;
            this.displayTitle = string.IsNullOrEmpty(displayTitle) ? fieldName : displayTitle;
        }

        public abstract object DefaultValue { get; }
    }

    public class DoubleFieldDisplayAttribute : FieldDisplayAttribute
    {
        public readonly double defaultValue;
        public readonly double min;
        public readonly double max;
        public readonly string units;

        public DoubleFieldDisplayAttribute(string fieldName, string displayTitle, double defaultValue = 0.0,
            double min = double.MinValue, double max = double.MaxValue, string units = "")
            : base(fieldName, displayTitle)
        {
            this.defaultValue = defaultValue;
            this.min = min;
            this.max = max;
            this.units = units;
        }

        public override object DefaultValue => defaultValue;
    }

    public class IntFieldDisplayAttribute : FieldDisplayAttribute
    {
        public readonly int defaultValue;
        public readonly int min;
        public readonly int max;
        public readonly string units;

        public IntFieldDisplayAttribute(string fieldName, string displayTitle, int defaultValue = 0,
            int min = int.MinValue, int max = int.MaxValue, string unit = "")
            : base(fieldName, displayTitle)
        {
            this.defaultValue = defaultValue;
            this.min = min;
            this.max = max;
            units = unit;
        }

        //Form with the other parameter names; its numbers are doubles so that positional calls pick the form above
        public IntFieldDisplayAttribute(string fieldName, string displayTitle = "", double defaultValue = 0,
            double minValue = int.MinValue, double maxValue = int.MaxValue, string suffixText = "")
            : this(fieldName, displayTitle, (int)defaultValue, (int)minValue, (int)maxValue, suffixText)
        {
        }

        public override object DefaultValue => defaultValue;
    }

    public class BoolDisplayAttribute : FieldDisplayAttribute
    {
        public readonly bool defaultValue;

        public BoolDisplayAttribute(string fieldName, string displayTitle, bool defaultValue = false)
            : base(fieldName, displayTitle)
        {
            this.defaultValue = defaultValue;
        }

        public override object DefaultValue => defaultValue;
    }

    public class StringFieldDisplayAttribute : FieldDisplayAttribute
    {
        public readonly string defaultValue;

        public StringFieldDisplayAttribute(string fieldName, string displayTitle = "", string defaultValue = "")
            : base(fieldName, displayTitle)
        {
            this.defaultValue = defaultValue ?? "";
        }

        public override object DefaultValue => defaultValue;
    }

    public class MultiLineStringFieldDisplayAttribute : StringFieldDisplayAttribute
    {
        public MultiLineStringFieldDisplayAttribute(string fieldName, string displayTitle = "", string defaultValue = "")
            : base(fieldName, displayTitle, defaultValue)
        {
        }
    }

    public class ScriptFieldDisplayAttribute : StringFieldDisplayAttribute
    {
        public ScriptFieldDisplayAttribute(string fieldName, string displayTitle, string defaultValue)
            : base(fieldName, displayTitle, defaultValue)
        {
        }
    }

    //A value picked from a list of ValueNamePairs: a static or instance method of that name on the class, or a
    //list the library knows (GenFreq..., AudioChannel... names), or else the enum's own values
    public class EnumDropdownDisplayAttribute : FieldDisplayAttribute
    {
        public readonly int defaultValue;
        public readonly string choiceListMethodName;

        public EnumDropdownDisplayAttribute(string fieldName, string displayTitle, int defaultValue, string choiceListMethodName)
            : base(fieldName, displayTitle)
        {
            this.defaultValue = defaultValue;
            this.choiceListMethodName = choiceListMethodName;
        }

        public override object DefaultValue => defaultValue;
    }

    //A string picked from a list of strings returned by a method of the class
    public class StringDropdownDisplayAttribute : FieldDisplayAttribute
    {
        public readonly string defaultValue;
        public readonly bool useDefaultLoadMethod;
        public readonly string staticDropdownEnumeratorMethodName;
        public readonly bool rebuildOnChange;

        public StringDropdownDisplayAttribute(string fieldName, string displayTitle, string defaultValue,
            bool useDefaultLoadMethod = false, string staticDropdownEnumeratorMethodName = null, bool rebuildOnChange = false)
            : base(fieldName, displayTitle)
        {
            this.defaultValue = defaultValue;
            this.useDefaultLoadMethod = useDefaultLoadMethod;
            this.staticDropdownEnumeratorMethodName = staticDropdownEnumeratorMethodName;
            this.rebuildOnChange = rebuildOnChange;
        }

        public override object DefaultValue => defaultValue ?? "";
    }
}
