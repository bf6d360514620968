/*
 * Keeps one persistent instance that watches the TMP input field currently selected in the
 * EventSystem. While that field is focused, its text is copied every frame. On the first frame
 * after focus is lost, the copied text is written back if it is non-empty and differs, and the
 * caret is moved to its end. Tracking is then cleared so the next focused field can be picked up.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class TMPInputFieldKeyboardCancelFix : MonoBehaviour
{
    public static TMPInputFieldKeyboardCancelFix Instance { get; private set; }

    private TMP_InputField _activeField;
    private string _lastGoodText;

    void Awake()
    {
        // A later copy destroys its whole GameObject and leaves Instance pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Detach from parent so DontDestroyOnLoad works
        transform.parent = null;

        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (EventSystem.current == null)
            return;

        // Detect selected object
        if (_activeField == null)
        {
            var selected = EventSystem.current.currentSelectedGameObject;
            var tmp = selected != null ? selected.GetComponent<TMP_InputField>() : null;
            if (tmp != null && tmp.isFocused)
            {
                _activeField = tmp;
                _lastGoodText = tmp.text;

                // Turns off TMP's own restore-on-escape for this field, so the text copied here is
                // what gets restored.
                if (tmp.restoreOriginalTextOnEscape)
                    tmp.restoreOriginalTextOnEscape = false;
            }
            return;
        }

        if (_activeField.isFocused)
        {
            _lastGoodText = _activeField.text;
            return;
        }

        // When not focused: restore text captured before deselect
        if (!string.IsNullOrEmpty(_lastGoodText) && _activeField.text != _lastGoodText)
        {
            _activeField.text = _lastGoodText;
            _activeField.caretPosition = _lastGoodText.Length;
            _activeField.selectionAnchorPosition = _lastGoodText.Length;
            _activeField.selectionFocusPosition = _lastGoodText.Length;
        }

        _activeField = null;
        _lastGoodText = null;
    }
}
