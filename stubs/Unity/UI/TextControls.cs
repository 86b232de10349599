// Stand-in for the Unity engine: the UI InputField and Dropdown, holding their text and options and raising their events.
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class EndEditEvent : UnityEvent<string>
        {
        }

        private string textField = "";
        private Text textComponentField;
        private int characterLimitField;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public Graphic placeholder { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }

        public bool multiLine
        {
            get { return lineType != LineType.SingleLine; }
        }

        public Text textComponent
        {
            get { return textComponentField; }
            set
            {
                textComponentField = value;
                UpdateLabel();
            }
        }

        public int characterLimit
        {
            get { return characterLimitField; }
            set
            {
                characterLimitField = Mathf.Max(0, value);
                if (characterLimitField > 0 && textField.Length > characterLimitField)
                {
                    SetText(textField.Substring(0, characterLimitField), true);
                }
            }
        }

        public string text
        {
            get { return textField; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            value = Validate(value ?? "");
            if (textField == value)
            {
                return;
            }
            textField = value;
            caretPosition = Mathf.Min(caretPosition, value.Length);
            UpdateLabel();
            if (sendCallback)
            {
                onValueChanged.Invoke(textField);
            }
        }

        private string Validate(string value)
        {
            if (lineType == LineType.SingleLine)
            {
                value = value.Replace("\n", "").Replace("\r", "").Replace("\t", "");
            }
            // Pin rejects a leading '-', whereas Unity validates Pin as an integer and allows it.
            // Name and EmailAddress text passes through unfiltered here, while Unity filters the
            // characters for both.
            if (contentType == ContentType.IntegerNumber || contentType == ContentType.DecimalNumber
                || contentType == ContentType.Alphanumeric || contentType == ContentType.Pin)
            {
                StringBuilder kept = new StringBuilder();
                foreach (char c in value)
                {
                    bool ok = char.IsDigit(c)
                        || (c == '-' && kept.Length == 0 && contentType != ContentType.Alphanumeric && contentType != ContentType.Pin)
                        || (c == '.' && contentType == ContentType.DecimalNumber && kept.ToString().IndexOf('.') < 0)
                        || (char.IsLetter(c) && contentType == ContentType.Alphanumeric);
                    if (ok)
                    {
                        kept.Append(c);
                    }
                }
                value = kept.ToString();
            }
            if (characterLimitField > 0 && value.Length > characterLimitField)
            {
                value = value.Substring(0, characterLimitField);
            }
            return value;
        }

        private void UpdateLabel()
        {
            if (textComponentField != null)
            {
                textComponentField.text = contentType == ContentType.Password || contentType == ContentType.Pin
                    ? new string('*', textField.Length)
                    : textField;
            }
            if (placeholder != null)
            {
                placeholder.enabled = string.IsNullOrEmpty(textField);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(textField);
        }

        /// <summary>
        /// Any mouse button activates the field here, whereas Unity's InputField responds only to
        /// the left button. onSubmit is never raised by this stub.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int valueField;

        /// <summary>
        /// Assigning a new list does not refresh the caption here, as Unity's options setter does.
        /// Call RefreshShownValue after replacing it.
        /// </summary>
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }
        public bool expanded { get; private set; }

        public int value
        {
            get { return valueField; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == valueField || options.Count == 0)
            {
                return;
            }
            valueField = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(valueField);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(valueField, 0, options.Count - 1)] : null;
            if (captionText != null)
            {
                captionText.text = data != null && data.text != null ? data.text : "";
            }
            if (captionImage != null)
            {
                captionImage.sprite = data?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Only the expanded flag is set here, and no item list is built from template. The value
        /// therefore changes only through value or SetValueWithoutNotify, never by picking an item.
        /// </summary>
        public void Show()
        {
            if (IsActive() && IsInteractable())
            {
                expanded = true;
            }
        }

        public void Hide()
        {
            expanded = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }
    }
}
