// Stands in for Unity's UnityEngine.UI.InputField (com.unity.ugui) and the typing both input field kinds share.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>What the console's `type` needs of an input field, legacy or TextMeshPro.</summary>
    internal interface IConsoleTextInput
    {
        /// <summary>Types the text as a user would (select, type each character through the field's validation, press Enter); null if done, else why not.</summary>
        string TypeText(string typed);

        string shownText { get; }
    }

    /// <summary>Typing rules of the content types: which characters a field takes at a position.</summary>
    internal static class TypedCharacters
    {
        public enum Validation { None, Digit, Integer, Decimal, Alphanumeric, Name, EmailAddress }

        public static char Validate(Validation validation, string text, int pos, char ch)
        {
            switch (validation)
            {
                case Validation.None:
                    return ch;
                case Validation.Digit:
                    return ch >= '0' && ch <= '9' ? ch : '\0';
                case Validation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    return ch == '-' && pos == 0 && !text.Contains("-") ? ch : '\0';
                case Validation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    return (ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",") ? ch : '\0';
                case Validation.Alphanumeric:
                    return (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') ? ch : '\0';
                case Validation.Name:
                    if (char.IsLetter(ch))
                    {
                        bool wordStart = pos == 0 || text[pos - 1] == ' ';
                        return wordStart ? char.ToUpper(ch) : char.ToLower(ch);
                    }
                    if (ch == '\'') return pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' && !text.Contains("'") ? ch : '\0';
                    if (ch == ' ') return pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' ? ch : '\0';
                    return '\0';
                case Validation.EmailAddress:
                    if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')) return ch;
                    if (ch == '@') return text.IndexOf('@') == -1 ? ch : '\0';
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                    if (ch == '.')
                    {
                        char last = pos > 0 && pos <= text.Length ? text[pos - 1] : ' ';
                        return last != '.' ? ch : '\0';
                    }
                    return '\0';
            }
            return ch;
        }

        /// <summary>The text after typing each character at the end: the field's own validator if set, else its content type's rule; the limit caps the length.</summary>
        public static string Type(string typed, int characterLimit, System.Func<string, int, char, char> validator, Validation validation, bool singleLine)
        {
            string text = "";
            foreach (char c in typed)
            {
                if (characterLimit > 0 && text.Length >= characterLimit) break;
                if (singleLine && (c == '\n' || c == '\r')) continue;
                char accepted = validator != null ? validator(text, text.Length, c) : Validate(validation, text, text.Length, c);
                if (accepted != '\0') text += accepted;
            }
            return text;
        }
    }

    /// <summary>
    /// Unlike Unity's InputField, this stub has no content type, line type, character limit or
    /// onValidateInput, so its typing passes no limit and no validator.
    /// </summary>
    public class InputField : Selectable, IPointerClickHandler, IConsoleTextInput
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = "";

        [System.NonSerialized] bool m_AllowInput;

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }

        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public bool isFocused => m_AllowInput;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                // The value is stored as given. Unity's setter also applies the line type,
                // character validation and character limit before storing.
                m_Text = value;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Shows the text in the text component; the placeholder only while empty.</summary>
        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            // Focus starts at once here. Unity waits for the next update, and it also refuses a
            // field whose text component or font is missing.
            m_AllowInput = true;
        }

        /// <summary>Ends the edit: onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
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

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        string IConsoleTextInput.shownText => m_Text;

        string IConsoleTextInput.TypeText(string typed)
        {
            if (!IsActive() || !IsInteractable()) return "not interactable";
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            ActivateInputField();
            text = TypedCharacters.Type(typed, 0, null, TypedCharacters.Validation.None, true);
            DeactivateInputField();
            return null;
        }
    }
}
