// Stand-in for the Unity engine: UI controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar) that hold state and raise events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation
        {
            get { return new Navigation { mode = Mode.Automatic }; }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        private bool interactableField = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        public bool isPointerInside { get; private set; }
        public bool isPointerDown { get; private set; }
        public bool hasSelection { get; private set; }

        public bool interactable
        {
            get { return interactableField; }
            set
            {
                if (interactableField != value)
                {
                    interactableField = value;
                    // This throws when EventSystem.current is null, and Select below lacks the
                    // same check. Unity tests for a missing EventSystem first. This stub also
                    // applies no color tint or other transition.
                    if (!value && EventSystem.current.currentSelectedGameObject == gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }
            }
        }

        public Image image
        {
            // When targetGraphic is null, this falls back to the object's own Graphic. Unity's
            // image returns only targetGraphic cast to Image.
            get { return (targetGraphic ?? GetComponent<Graphic>()) as Image; }
            set { targetGraphic = value; }
        }

        protected override void Awake()
        {
            if (targetGraphic == null)
            {
                targetGraphic = GetComponent<Graphic>();
            }
        }

        public virtual bool IsInteractable()
        {
            if (!interactableField)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (!EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>
        /// Any mouse button counts here, and the control is selected even when the navigation mode
        /// is None. Unity ignores buttons other than the left one and skips selecting when
        /// navigation is None.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            isPointerDown = true;
            if (IsInteractable())
            {
                Select();
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Press();
            }
        }

        private void Press()
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition
        {
            None,
            Fade
        }

        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool isOnField;
        private ToggleGroup groupField;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;

        public bool isOn
        {
            get { return isOnField; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return groupField; }
            set
            {
                // The toggle is registered with the group and notifies it even while inactive.
                // Unity does both only while the toggle is active.
                groupField?.UnregisterToggle(this);
                groupField = value;
                if (value != null)
                {
                    value.RegisterToggle(this);
                    if (isOnField)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (isOnField == value)
            {
                return;
            }
            isOnField = value;
            if (groupField != null && groupField.isActiveAndEnabled && IsActive())
            {
                if (isOnField || (!groupField.AnyTogglesOn() && !groupField.allowSwitchOff))
                {
                    isOnField = true;
                    groupField.NotifyToggleOn(this, sendCallback);
                }
            }
            if (graphic != null)
            {
                // The fade is always instant, whatever toggleTransition says. Unity fades over 0.1
                // seconds when the transition is Fade.
                graphic.CrossFadeAlpha(isOnField ? 1f : 0f, 0f, true);
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(isOnField);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        protected override void OnDestroy()
        {
            groupField?.UnregisterToggle(this);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
            {
                toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A null or unregistered toggle is accepted here. Unity's ToggleGroup throws
            // ArgumentException for one before turning the others off.
            foreach (Toggle other in toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return toggles.Any(t => t.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return toggles.Where(t => t.isOn);
        }

        public Toggle GetFirstActiveToggle()
        {
            return ActiveToggles().FirstOrDefault();
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle toggle in toggles.ToArray())
            {
                if (sendCallback)
                {
                    toggle.isOn = false;
                }
                else
                {
                    toggle.SetIsOnWithoutNotify(false);
                }
            }
            allowSwitchOff = oldAllowSwitchOff;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        public class SliderEvent : UnityEvent<float>
        {
        }

        private float minValueField;
        private float maxValueField = 1f;
        private bool wholeNumbersField;
        private float valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }

        public float minValue
        {
            get { return minValueField; }
            set
            {
                minValueField = value;
                Set(valueField, true);
            }
        }

        public float maxValue
        {
            get { return maxValueField; }
            set
            {
                maxValueField = value;
                Set(valueField, true);
            }
        }

        public bool wholeNumbers
        {
            get { return wholeNumbersField; }
            set
            {
                wholeNumbersField = value;
                Set(valueField, true);
            }
        }

        public virtual float value
        {
            get { return wholeNumbersField ? Mathf.Round(valueField) : valueField; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValueField, maxValueField) ? 0f : Mathf.InverseLerp(minValueField, maxValueField, value); }
            set { this.value = Mathf.Lerp(minValueField, maxValueField, value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            // The value is clamped between the smaller and the larger bound, so with min 1 and max
            // 0 an input of 5 gives 1. Unity's Slider passes minValue and maxValue to Mathf.Clamp
            // unchanged.
            float newValue = Mathf.Clamp(input, Mathf.Min(minValueField, maxValueField), Mathf.Max(minValueField, maxValueField));
            if (wholeNumbersField)
            {
                newValue = Mathf.Round(newValue);
            }
            if (valueField == newValue)
            {
                return;
            }
            // fillRect and handleRect are never moved or resized here, while Unity updates them on
            // each value change. Scrollbar's handleRect is likewise left alone.
            valueField = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float valueField;
        private float sizeField = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public RectTransform handleRect { get; set; }
        public int numberOfSteps { get; set; }

        public float size
        {
            get { return sizeField; }
            set { sizeField = Mathf.Clamp01(value); }
        }

        public float value
        {
            get
            {
                if (numberOfSteps > 1)
                {
                    return Mathf.Round(valueField * (numberOfSteps - 1)) / (numberOfSteps - 1);
                }
                return valueField;
            }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float old = value;
            valueField = Mathf.Clamp01(input);
            if (sendCallback && old != value)
            {
                onValueChanged.Invoke(value);
            }
        }
    }
}
