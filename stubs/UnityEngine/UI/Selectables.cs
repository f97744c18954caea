// Part of the engine stand-in: the interactive widgets of UnityEngine.UI — Selectable, ColorBlock,
// Button, Toggle and ToggleGroup, Slider, Scrollbar, Dropdown, InputField. Each keeps its value and
// raises its event when the value changes, with the engine's rules (clamping, toggle groups, focus).
// Stand-in control: a test clicks a button with button.onClick.Invoke() (or OnPointerClick/OnSubmit,
// which also check interactable, as a toggle's do), sets toggle.isOn, slider.value, dropdown.value, inputField.text;
// inputField.ActivateInputField() then DeactivateInputField() ends an edit and fires onEndEdit.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color disabledColor { get; set; }

        /// <summary>The engine's default tints.</summary>
        internal static ColorBlock Default {
            get {
                return new ColorBlock {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f)
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.Default;

        /// <summary>Turning it off drops the selection from this object, as the engine does.</summary>
        public bool interactable {
            get { return m_Interactable; }
            set {
                if (m_Interactable == value) {
                    return;
                }
                m_Interactable = value;
                var system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject && !system.alreadySelecting) {
                    system.SetSelectedGameObject(null);
                }
            }
        }

        public ColorBlock colors {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>Interactable, and no enabled CanvasGroup above (or on) the object turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) {
                return false;
            }
            for (var t = transform; t != null; t = t.parent) {
                foreach (var group in t.GetComponents<CanvasGroup>()) {
                    if (group.enabled && !group.interactable) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>A left press selects it, if it can be used (so a press on a widget stays with the widget).</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null) {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick;

        public ButtonClickedEvent onClick {
            get { return UnityEventBase.Own(ref m_OnClick, this); }
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) {
                return;
            }
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        ToggleEvent m_OnValueChanged;

        public ToggleEvent onValueChanged {
            get { return UnityEventBase.Own(ref m_OnValueChanged, this); }
        }

        public ToggleGroup group {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        /// <summary>Setting it raises onValueChanged when it changes; in a group, turning one on turns the others off,
        /// and the last one stays on unless the group allows switching off.</summary>
        public bool isOn {
            get { return m_IsOn; }
            set { Set(value); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            ToggleGroup oldGroup = m_Group;
            if (m_Group != null) {
                m_Group.UnregisterToggle(this);
            }
            if (setMemberValue) {
                m_Group = newGroup;
            }
            if (newGroup != null && IsActive()) {
                newGroup.RegisterToggle(this);
            }
            if (newGroup != null && newGroup != oldGroup && isOn && IsActive()) {
                newGroup.NotifyToggleOn(this);
            }
        }

        void Set(bool value)
        {
            if (m_IsOn == value) {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && IsActive()) {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
            }
            // as in the engine, a toggle kept on by its group still reports (true)
            onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A left click or a submit flips it, if it can be used.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }

        void InternalToggle()
        {
            if (IsActive() && IsInteractable()) {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        /// <summary>The registered toggles that still point at this group (a clone's copied list may hold the original's).</summary>
        List<Toggle> Members()
        {
            m_Toggles.RemoveAll(t => t == null || t.group != this);
            return new List<Toggle>(m_Toggles);
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) {
                m_Toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in Members()) {
                if (other != toggle) {
                    other.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return Members().Exists(t => t.isOn);
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        SliderEvent m_OnValueChanged;

        public SliderEvent onValueChanged {
            get { return UnityEventBase.Own(ref m_OnValueChanged, this); }
        }

        /// <summary>Changing a bound clamps the value again (raising onValueChanged if it moves).</summary>
        public float minValue {
            get { return m_MinValue; }
            set {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue {
            get { return m_MaxValue; }
            set {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers {
            get { return m_WholeNumbers; }
            set {
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        /// <summary>Clamped to minValue..maxValue and rounded if wholeNumbers; raises onValueChanged when it changes.</summary>
        public float value {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) {
                newValue = Mathf.Round(newValue);
            }
            if (m_Value == newValue) {
                return;
            }
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] RectTransform m_HandleRect;
        ScrollEvent m_OnValueChanged;

        /// <summary>The handle's RectTransform (a child of the scrollbar).</summary>
        public RectTransform handleRect {
            get { return m_HandleRect; }
            set { m_HandleRect = value; }
        }

        public ScrollEvent onValueChanged {
            get { return UnityEventBase.Own(ref m_OnValueChanged, this); }
        }

        /// <summary>Kept between 0 and 1; raises onValueChanged when it changes.</summary>
        public float value {
            get { return m_Value; }
            set {
                float newValue = Mathf.Clamp01(value);
                if (m_Value == newValue) {
                    return;
                }
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }

        /// <summary>The handle's share of the bar, between 0 and 1.</summary>
        public float size {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        DropdownEvent m_OnValueChanged;

        public DropdownEvent onValueChanged {
            get { return UnityEventBase.Own(ref m_OnValueChanged, this); }
        }

        /// <summary>Shows the chosen option's text.</summary>
        public Text captionText {
            get { return m_CaptionText; }
            set {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options {
            get { return m_Options; }
            set {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        /// <summary>The chosen option's index, clamped to the options; raises onValueChanged when it changes.
        /// With no options it stays as it is.</summary>
        public int value {
            get { return m_Value; }
            set {
                if (value == m_Value || m_Options.Count == 0) {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var text in options) {
                m_Options.Add(new OptionData(text));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        void RefreshShownValue()
        {
            if (m_CaptionText == null) {
                return;
            }
            m_CaptionText.text = m_Options.Count > 0 ? (m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "") : "";
        }
    }

    public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = "";
        OnChangeEvent m_OnValueChanged;
        SubmitEvent m_OnEndEdit;
        bool focused;

        public OnChangeEvent onValueChanged {
            get { return UnityEventBase.Own(ref m_OnValueChanged, this); }
        }

        /// <summary>Raised when an edit ends (DeactivateInputField, losing the selection, being disabled).</summary>
        public SubmitEvent onEndEdit {
            get { return UnityEventBase.Own(ref m_OnEndEdit, this); }
        }

        /// <summary>A single line: null becomes "", line breaks, tabs and NULs are dropped; raises onValueChanged when it changes.</summary>
        public string text {
            get { return m_Text; }
            set {
                string newText = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", "");
                if (m_Text == newText) {
                    return;
                }
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused {
            get { return focused; }
        }

        /// <summary>Starts editing: the field takes the keyboard focus (at once; the engine waits for the next frame).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) {
                return;
            }
            focused = true;
        }

        /// <summary>Ends editing and raises onEndEdit with the text, if the field had the focus.</summary>
        public void DeactivateInputField()
        {
            if (!focused) {
                return;
            }
            focused = false;
            onEndEdit.Invoke(m_Text);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Enter (Return or keypad Enter) ends the edit of a focused single-line field, in the frame the key goes down.</summary>
        void Update()
        {
            if (focused && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) {
                DeactivateInputField();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }
    }
}
