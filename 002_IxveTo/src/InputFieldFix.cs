/*
 * When its TMP input field is selected, it waits time seconds of scaled time and then puts the
 * caret at the end of the text, so no text stays highlighted.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(TMP_InputField))]
public class InputFieldFix : MonoBehaviour, ISelectHandler
{
    private TMP_InputField inputField;
    public float time = 0.05f;

    void Awake()
    {
        inputField = GetComponent<TMP_InputField>();
    }

    public void OnSelect(BaseEventData eventData)
    {
        Debug.Log("[InputFieldFix] OnSelect called for " + inputField.name);
        StartCoroutine(RemoveSelection());
    }

    private System.Collections.IEnumerator RemoveSelection()
    {
        yield return new WaitForSeconds(time);

        Debug.Log("[InputFieldFix] Removing selection for " + inputField.name);

        // Move caret to end
        int textLength = inputField.text.Length;
        inputField.caretPosition = textLength;
        // Setting the anchor and the focus to the same index collapses the selection.
        inputField.selectionAnchorPosition = textLength;
        inputField.selectionFocusPosition = textLength;
    }
}
