// Working replacement of the RALNOFEN tools library: building plain UI widgets, and editors for property groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Parameters.View
{
    //Makes widget GameObjects (containers with layout, labels, toggles, input fields, dropdowns) under a parent
    public class WidgetFactory : MonoBehaviour
    {
        [Flags]
        public enum ContainerConfig
        {
            None = 0,
            Horizontal = 1,
            AddHorizontalLayout = 1,
            Vertical = 2,
            AddVerticalLayout = 2,
            ControlChildWidth = 4,
            ChildControlWidth = 4,
            ChildForceExpandWidth = 8,
            Expand = 16,
            ExpandHeight = 32,
            HorizontalFitContent = 64,
            VerticalFitContent = 128,
            Height = 256,
            Height0 = 512,
            Height1 = 1024,
            Height2 = 2048,
            Height4 = 4096
        }

        public enum TextItemFormattingOptions
        {
            None,
            Normal,
            Title
        }

        public enum ButtonFormattingOptions
        {
            None,
            Normal
        }

        public enum EditorWidgetFormattingOptions
        {
            None,
            Normal
        }

        public GameObject GetContainerWidget(ContainerConfig config, float flexibleLayoutScale = 1f, GameObject parent = null, float spacing = 0f)
        {
            return GetContainerWidget(parent, config, flexibleLayoutScale, spacing);
        }

        public GameObject GetContainerWidget(GameObject parent, ContainerConfig config, float flexibleLayoutScale = 1f, float spacing = 0f)
        {
            GameObject container = NewWidget("Container", parent);
            if ((config & ContainerConfig.Horizontal) != 0 || (config & ContainerConfig.Vertical) != 0)
            {
                HorizontalOrVerticalLayoutGroup layout = (config & ContainerConfig.Horizontal) != 0
                    ? container.AddComponent<HorizontalLayoutGroup>()
                    : (HorizontalOrVerticalLayoutGroup)container.AddComponent<VerticalLayoutGroup>();
                layout.spacing = spacing;
                layout.childControlWidth = (config & ContainerConfig.ControlChildWidth) != 0;
                layout.childForceExpandWidth = (config & ContainerConfig.ChildForceExpandWidth) != 0;
            }
            LayoutElement element = container.AddComponent<LayoutElement>();
            element.flexibleWidth = flexibleLayoutScale;
            element.flexibleHeight = (config & (ContainerConfig.Expand | ContainerConfig.ExpandHeight)) != 0 ? flexibleLayoutScale : -1f;
            if ((config & ContainerConfig.Height0) != 0)
            {
                element.preferredHeight = 0f;
            }
            else if ((config & ContainerConfig.Height1) != 0)
            {
                element.preferredHeight = 40f;
            }
            else if ((config & ContainerConfig.Height2) != 0)
            {
                element.preferredHeight = 80f;
            }
            else if ((config & ContainerConfig.Height4) != 0)
            {
                element.preferredHeight = 160f;
            }
            if ((config & (ContainerConfig.HorizontalFitContent | ContainerConfig.VerticalFitContent)) != 0)
            {
                ContentSizeFitter fitter = container.AddComponent<ContentSizeFitter>();
                if ((config & ContainerConfig.HorizontalFitContent) != 0)
                {
                    fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                }
                if ((config & ContainerConfig.VerticalFitContent) != 0)
                {
                    fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                }
            }
            return container;
        }

        public GameObject CreateLabelWidget(GameObject parent, string text,
            TextItemFormattingOptions itemOptions = TextItemFormattingOptions.Normal, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            GameObject label = NewWidget("Label", parent);
            Text component = label.AddComponent<Text>();
            component.text = text;
            component.alignment = alignment;
            if (itemOptions == TextItemFormattingOptions.Title)
            {
                component.fontStyle = FontStyle.Bold;
            }
            return label;
        }

        public GameObject CreateToggleWidget(GameObject parent, bool defaultValue = false,
            ButtonFormattingOptions displayOptions = ButtonFormattingOptions.Normal, Action<bool> customCallback = null)
        {
            GameObject widget = NewWidget("Toggle", parent);
            Toggle toggle = widget.AddComponent<Toggle>();
            toggle.isOn = defaultValue;
            if (customCallback != null)
            {
                toggle.onValueChanged.AddListener(b => customCallback(b));
            }
            return widget;
        }

        public GameObject CreateInputFieldWidget(GameObject parent, object defaultValue = null,
            EditorWidgetFormattingOptions displayOptions = EditorWidgetFormattingOptions.Normal,
            InputField.ContentType contentType = InputField.ContentType.Standard, Action<string> onEndEdit = null)
        {
            GameObject widget = NewWidget("InputField", parent);
            GameObject textObject = NewWidget("Text", widget);
            InputField field = widget.AddComponent<InputField>();
            field.textComponent = textObject.AddComponent<Text>();
            field.contentType = contentType;
            field.text = Convert.ToString(defaultValue ?? "", CultureInfo.InvariantCulture);
            if (onEndEdit != null)
            {
                field.onEndEdit.AddListener(s => onEndEdit(s));
            }
            return widget;
        }

        public GameObject CreateDropdownWidget(GameObject parent, IEnumerable<string> options, int value, Action<int> onValueChanged = null)
        {
            GameObject widget = NewWidget("Dropdown", parent);
            Dropdown dropdown = widget.AddComponent<Dropdown>();
            dropdown.options = options.Select(x => new Dropdown.OptionData(x)).ToList();
            dropdown.value = value;
            if (onValueChanged != null)
            {
                dropdown.onValueChanged.AddListener(i => onValueChanged(i));
            }
            return widget;
        }

        public GameObject CreateButtonWidget(GameObject parent, string text, Action onClick = null)
        {
            GameObject widget = NewWidget("Button", parent);
            Button button = widget.AddComponent<Button>();
            CreateLabelWidget(widget, text, TextItemFormattingOptions.Normal, TextAnchor.MiddleCenter);
            if (onClick != null)
            {
                button.onClick.AddListener(() => onClick());
            }
            return widget;
        }

        private static GameObject NewWidget(string name, GameObject parent)
        {
            var widget = new GameObject(name);
            widget.AddComponent<RectTransform>();
            if (parent != null)
            {
                widget.transform.SetParent(parent.transform, false);
            }
            return widget;
        }
    }
}

namespace RALNOFEN.Parameters.UI
{
    using RALNOFEN.Parameters.View;

    //Builds the editor of a property group: a row per displayed value whose widget writes the value back, and for each
    //slot a dropdown of its choices (a change puts a new default group of that class there) followed by the child's editor
    public static class PropertyGroupEditor
    {
        public static GameObject Build(IPropertyGroup group, GameObject parent, WidgetFactory factory, Action onStructureChanged = null)
        {
            GameObject root = factory.GetContainerWidget(parent, WidgetFactory.ContainerConfig.AddVerticalLayout | WidgetFactory.ContainerConfig.VerticalFitContent);
            GroupLayout layout = GroupLayout.Get(group.GetType());
            foreach (object entry in layout.DisplayOrder())
            {
                if (entry is FieldBinding field)
                {
                    BuildField(group, field, root, factory, onStructureChanged);
                }
                else
                {
                    BuildSlot(group, (SlotBinding)entry, root, factory, onStructureChanged);
                }
            }
            return root;
        }

        private static GameObject Row(GameObject parent, WidgetFactory factory, string title)
        {
            GameObject row = factory.GetContainerWidget(parent, WidgetFactory.ContainerConfig.AddHorizontalLayout | WidgetFactory.ContainerConfig.ChildControlWidth);
            factory.CreateLabelWidget(row, title, WidgetFactory.TextItemFormattingOptions.Normal, TextAnchor.MiddleRight);
            return row;
        }

        private static void BuildField(IPropertyGroup group, FieldBinding field, GameObject parent, WidgetFactory factory, Action onStructureChanged)
        {
            GameObject row = Row(parent, factory, field.display.displayTitle);
            object value = field.property.GetValue(group);
            switch (field.display)
            {
                case BoolDisplayAttribute _:
                    factory.CreateToggleWidget(row, value is bool b && b, customCallback: x => PropertyGroupExtensions.SetField(group, field, x));
                    break;
                case EnumDropdownDisplayAttribute enumDisplay:
                    List<ValueNamePair> choices = ChoiceLists.GetChoices(group, field, enumDisplay.choiceListMethodName);
                    int current = Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture);
                    int shownChoice = Math.Max(0, choices.FindIndex(c => c.value == current));
                    //A dropdown holds the choice it shows
                    if (choices.Count > 0)
                    {
                        PropertyGroupExtensions.SetField(group, field, choices[shownChoice].value);
                    }
                    factory.CreateDropdownWidget(row, choices.Select(c => c.name), shownChoice,
                        i => PropertyGroupExtensions.SetField(group, field, choices[i].value));
                    break;
                case StringDropdownDisplayAttribute stringDisplay:
                    List<string> options = ChoiceLists.GetStrings(group, stringDisplay.staticDropdownEnumeratorMethodName);
                    int shownOption = Math.Max(0, options.IndexOf(value as string));
                    if (options.Count > 0)
                    {
                        PropertyGroupExtensions.SetField(group, field, options[shownOption]);
                    }
                    factory.CreateDropdownWidget(row, options, shownOption, i =>
                    {
                        PropertyGroupExtensions.SetField(group, field, options[i]);
                        if (stringDisplay.rebuildOnChange)
                        {
                            onStructureChanged?.Invoke();
                        }
                    });
                    break;
                default:
                    InputField.ContentType contentType = field.display is DoubleFieldDisplayAttribute ? InputField.ContentType.DecimalNumber :
                        field.display is IntFieldDisplayAttribute ? InputField.ContentType.IntegerNumber : InputField.ContentType.Standard;
                    GameObject input = factory.CreateInputFieldWidget(row, value, contentType: contentType, onEndEdit: text => WriteText(group, field, text));
                    if (field.display is MultiLineStringFieldDisplayAttribute)
                    {
                        input.GetComponent<InputField>().lineType = InputField.LineType.MultiLineNewline;
                    }
                    break;
            }
            if (field.keyProperty != null)
            {
                factory.CreateInputFieldWidget(row, field.keyProperty.GetValue(group) ?? "",
                    onEndEdit: text => field.keyProperty.SetValue(group, text ?? ""));
            }
        }

        //Parses the text into the field's type and keeps it within the attribute's bounds; bad text is ignored
        public static void WriteText(IPropertyGroup group, FieldBinding field, string text)
        {
            try
            {
                switch (field.display)
                {
                    case DoubleFieldDisplayAttribute d:
                        double number = double.Parse(text, CultureInfo.InvariantCulture);
                        PropertyGroupExtensions.SetField(group, field, Math.Min(d.max, Math.Max(d.min, number)));
                        break;
                    case IntFieldDisplayAttribute i:
                        int integer = int.Parse(text, CultureInfo.InvariantCulture);
                        PropertyGroupExtensions.SetField(group, field, Math.Min(i.max, Math.Max(i.min, integer)));
                        break;
                    default:
                        PropertyGroupExtensions.SetField(group, field, text);
                        break;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        private static void BuildSlot(IPropertyGroup group, SlotBinding slot, GameObject parent, WidgetFactory factory, Action onStructureChanged)
        {
            GameObject row = Row(parent, factory, slot.title);
            if (slot.isList)
            {
                var list = slot.property.GetValue(group) as IList;
                if (list == null)
                {
                    return;
                }
                factory.CreateDropdownWidget(row, slot.choices.Select(GroupLayout.ChoiceTitle), 0);
                factory.CreateButtonWidget(row, "Add", () =>
                {
                    Dropdown dropdown = row.GetComponentInChildren<Dropdown>();
                    list.Add(PropertyGroupExtensions.CreateGroup(slot.choices[dropdown.value], group));
                    onStructureChanged?.Invoke();
                });
                foreach (IPropertyGroup item in list.OfType<IPropertyGroup>().ToList())
                {
                    GameObject itemRow = Row(parent, factory, string.IsNullOrEmpty(item.ItemTitle) ? GroupLayout.ChoiceTitle(item.GetType()) : item.ItemTitle);
                    factory.CreateButtonWidget(itemRow, "Remove", () =>
                    {
                        list.Remove(item);
                        onStructureChanged?.Invoke();
                    });
                    Build(item, parent, factory, onStructureChanged);
                }
                return;
            }
            var child = slot.property.GetValue(group) as IPropertyGroup;
            int index = child == null ? 0 : Math.Max(0, slot.choices.IndexOf(child.GetType()));
            if (slot.choices.Count > 1)
            {
                factory.CreateDropdownWidget(row, slot.choices.Select(GroupLayout.ChoiceTitle), index, i =>
                {
                    slot.property.SetValue(group, PropertyGroupExtensions.CreateGroup(slot.choices[i], group));
                    onStructureChanged?.Invoke();
                });
            }
            if (child != null)
            {
                Build(child, parent, factory, onStructureChanged);
            }
        }
    }

    //The choices of dropdown fields: a method of that name on the group (static or instance), the library's generation
    //frequency lists ("GenFreq" followed by the allowed values), or the values of the field's enum
    public static class ChoiceLists
    {
        private static readonly string[] frequencyNames = { "Per Call", "Per Step", "Per Trial", "Per Run" };

        public static List<ValueNamePair> GetChoices(IPropertyGroup group, FieldBinding field, string methodName)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                MethodInfo method = group.GetType().GetMethod(methodName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy,
                    null, Type.EmptyTypes, null);
                if (method != null && method.Invoke(method.IsStatic ? null : group, null) is IEnumerable<ValueNamePair> pairs)
                {
                    return pairs.ToList();
                }
                if (methodName.StartsWith("GenFreq", StringComparison.Ordinal))
                {
                    return methodName.Where(char.IsDigit).Select(c => c - '0')
                        .Where(i => i < frequencyNames.Length)
                        .Select(i => new ValueNamePair(i, frequencyNames[i])).ToList();
                }
            }
            Type type = field.ValueType;
            if (type.IsEnum)
            {
                return Enum.GetValues(type).Cast<object>().Distinct()
                    .Select(v => new ValueNamePair(Convert.ToInt32(v, CultureInfo.InvariantCulture), v.ToString())).ToList();
            }
            return new List<ValueNamePair>();
        }

        public static List<string> GetStrings(IPropertyGroup group, string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                return new List<string>();
            }
            MethodInfo method = group.GetType().GetMethod(methodName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy,
                null, Type.EmptyTypes, null);
            return method?.Invoke(method.IsStatic ? null : group, null) is IEnumerable<string> strings ? strings.ToList() : new List<string>();
        }
    }
}
