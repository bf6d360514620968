// Stands in for the TextMeshPro package's TMP_InputField and TMP_Dropdown (TMPro): text, focus, selection and their events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, IConsoleTextInput
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [System.Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_OnFocusSelectAll = true;
        [SerializeField] bool m_ResetOnDeActivation = true;
        [SerializeField] bool m_RestoreOriginalTextOnEscape = true;
        [SerializeField] bool m_HideMobileInput;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = "";

        [System.NonSerialized] bool m_AllowInput;
        int m_StringPosition;
        int m_SelectAnchor;
        int m_SelectFocus;

        public OnValidateInput onValidateInput;

        /// <summary>Never assigned, it is a new "Text" child, as in Unity's default input field; likewise the placeholder.</summary>
        public TMP_Text textComponent
        {
            get
            {
                // TextMeshPro's getter only returns the assigned component, which is null when
                // none is set. This stub instead creates a child the first time the getter is read
                // and keeps it.
                if (m_TextComponent == null)
                {
                    m_TextComponent = DefaultChildren.Text<TextMeshProUGUI>(this, "Text");
                    UpdateLabel();
                }
                return m_TextComponent;
            }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get
            {
                // As with textComponent, TextMeshPro returns null for an unassigned placeholder,
                // while this stub creates and keeps a child.
                if (m_Placeholder == null)
                {
                    m_Placeholder = DefaultChildren.Text<TextMeshProUGUI>(this, "Placeholder");
                    UpdateLabel();
                }
                return m_Placeholder;
            }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        internal TMP_Text assignedTextComponent => m_TextComponent;

        internal Graphic assignedPlaceholder => m_Placeholder;

        /// <summary>Setting it sets the matching validation, line type, input type and keyboard, as in TextMeshPro.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                EnforceContentType();
                UpdateLabel();
            }
        }

        public LineType lineType
        {
            get => m_LineType;
            set
            {
                m_LineType = value;
                if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected && m_LineType != LineType.SingleLine)
                    m_ContentType = ContentType.Custom;
            }
        }

        /// <summary>
        /// Changing characterValidation or keyboardType here leaves contentType as it is, whereas
        /// TextMeshPro switches contentType to Custom when either one changes.
        /// </summary>
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }

        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set => m_KeyboardType = value; }

        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Mathf.Max(0, value); }

        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        public bool richText { get => m_RichText; set => m_RichText = value; }

        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }

        public bool resetOnDeActivation { get => m_ResetOnDeActivation; set => m_ResetOnDeActivation = value; }

        public bool restoreOriginalTextOnEscape { get => m_RestoreOriginalTextOnEscape; set => m_RestoreOriginalTextOnEscape = value; }

        public bool shouldHideMobileInput { get => m_HideMobileInput; set => m_HideMobileInput = value; }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }

        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public bool isFocused => m_AllowInput;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Single-line fields drop line breaks; the character limit cuts the rest; the caret stays inside the text.</summary>
        void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            ClampPositions();
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        public int caretPosition
        {
            get => m_SelectFocus;
            set { m_SelectAnchor = m_SelectFocus = value; ClampPositions(); }
        }

        public int stringPosition
        {
            get => m_StringPosition;
            set { m_StringPosition = value; ClampPositions(); }
        }

        public int selectionAnchorPosition
        {
            get => m_SelectAnchor;
            set { m_SelectAnchor = value; ClampPositions(); }
        }

        public int selectionFocusPosition
        {
            get => m_SelectFocus;
            set { m_SelectFocus = value; ClampPositions(); }
        }

        void ClampPositions()
        {
            int length = m_Text.Length;
            m_StringPosition = Mathf.Clamp(m_StringPosition, 0, length);
            m_SelectAnchor = Mathf.Clamp(m_SelectAnchor, 0, length);
            m_SelectFocus = Mathf.Clamp(m_SelectFocus, 0, length);
        }

        public void MoveTextEnd(bool shift)
        {
            m_StringPosition = m_Text.Length;
            m_SelectFocus = m_Text.Length;
            if (!shift) m_SelectAnchor = m_SelectFocus;
        }

        /// <summary>Shows the text (stars for passwords) in the text component; the placeholder only while empty.</summary>
        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ForceLabelUpdate() => UpdateLabel();

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.Default;
                    m_CharacterValidation = CharacterValidation.None;
                    return;
                case ContentType.Autocorrected:
                    m_InputType = InputType.AutoCorrect;
                    m_KeyboardType = TouchScreenKeyboardType.Default;
                    m_CharacterValidation = CharacterValidation.None;
                    return;
                case ContentType.IntegerNumber:
                    Set(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer);
                    return;
                case ContentType.DecimalNumber:
                    Set(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumbersAndPunctuation, CharacterValidation.Decimal);
                    return;
                case ContentType.Alphanumeric:
                    Set(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.ASCIICapable, CharacterValidation.Alphanumeric);
                    return;
                case ContentType.Name:
                    Set(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.Name);
                    return;
                case ContentType.EmailAddress:
                    Set(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.EmailAddress, CharacterValidation.EmailAddress);
                    return;
                case ContentType.Password:
                    Set(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.Default, CharacterValidation.None);
                    return;
                case ContentType.Pin:
                    Set(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.NumberPad, CharacterValidation.Digit);
                    return;
            }
        }

        void Set(LineType line, InputType input, TouchScreenKeyboardType keyboard, CharacterValidation validation)
        {
            m_LineType = line;
            m_InputType = input;
            m_KeyboardType = keyboard;
            m_CharacterValidation = validation;
        }

        /// <summary>Starts editing when active and interactable; with onFocusSelectAll the whole text is selected.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_AllowInput) return;
            // Focus starts at once in this stub. TextMeshPro defers activation to its next update,
            // so there isFocused turns true one frame later.
            m_AllowInput = true;
            if (m_OnFocusSelectAll)
            {
                m_SelectAnchor = 0;
                m_SelectFocus = m_Text.Length;
            }
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (clearSelection || m_ResetOnDeActivation) m_SelectAnchor = m_SelectFocus = m_StringPosition = m_Text.Length;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        TypedCharacters.Validation validation => m_CharacterValidation switch
        {
            CharacterValidation.Digit => TypedCharacters.Validation.Digit,
            CharacterValidation.Integer => TypedCharacters.Validation.Integer,
            CharacterValidation.Decimal => TypedCharacters.Validation.Decimal,
            CharacterValidation.Alphanumeric => TypedCharacters.Validation.Alphanumeric,
            CharacterValidation.Name => TypedCharacters.Validation.Name,
            CharacterValidation.EmailAddress => TypedCharacters.Validation.EmailAddress,
            _ => TypedCharacters.Validation.None,
        };

        string IConsoleTextInput.shownText => m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;

        /// <summary>Selects the field, types each character through onValidateInput or the content type, lets a frame pass, then presses Enter: a single-line field sends onSubmit, and the edit ends with onEndEdit.</summary>
        string IConsoleTextInput.TypeText(string typed)
        {
            if (!IsActive() || !IsInteractable()) return "not interactable";
            if (m_ReadOnly) return "read-only";
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            else OnSelect(new BaseEventData(null));
            ActivateInputField();
            System.Func<string, int, char, char> validator = onValidateInput != null ? (t, i, c) => onValidateInput(t, i, c) : null;
            text = TypedCharacters.Type(typed, m_CharacterLimit, validator, validation, m_LineType != LineType.MultiLineNewline);
            m_StringPosition = m_SelectAnchor = m_SelectFocus = m_Text.Length;
            // Typing takes frames on a device: the field is seen focused with the typed text before Enter.
            if (!UnityEngine.StandIn.Host.InFrame) UnityEngine.StandIn.Host.Frame();
            if (m_LineType != LineType.MultiLineNewline) m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
            return null;
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public string text { get => m_Text; set => m_Text = value; }

            public OptionData() { }

            public OptionData(string text) { this.text = text; }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        [System.NonSerialized] bool m_Expanded;

        /// <summary>Never assigned, it is a new "Label" child, as in Unity's default dropdown.</summary>
        public TMP_Text captionText
        {
            get
            {
                // TextMeshPro's getter returns null for an unassigned caption, while this stub
                // creates a child and shows the current value in it.
                if (m_CaptionText == null)
                {
                    m_CaptionText = DefaultChildren.Text<TextMeshProUGUI>(this, "Label");
                    RefreshShownValue();
                }
                return m_CaptionText;
            }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        internal TMP_Text assignedCaptionText => m_CaptionText;

        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; RefreshShownValue(); } }

        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        /// <summary>Clamps to the options (-1 allowed with a placeholder), shows the choice and, when it changed, tells the listeners.</summary>
        void SetValue(int input, bool sendCallback)
        {
            int lowest = m_Placeholder != null ? -1 : 0;
            int clamped = m_Options.Count == 0 ? lowest : Mathf.Clamp(input, lowest, m_Options.Count - 1);
            if (clamped == m_Value) return;
            m_Value = clamped;
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>Puts the chosen option's text in the caption, or shows the placeholder with no choice.</summary>
        public void RefreshShownValue()
        {
            OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : "";
            if (m_Placeholder != null) m_Placeholder.enabled = m_Options.Count == 0 || m_Value == -1;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options) m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = m_Placeholder != null ? -1 : 0;
            RefreshShownValue();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable()) return;
            // This stub only sets a flag. TextMeshPro builds the list of options from its template
            // here.
            m_Expanded = true;
        }

        public void Hide() => m_Expanded = false;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        protected override void OnDisable()
        {
            m_Expanded = false;
            base.OnDisable();
        }
    }
}
