using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Slides screenParentPanel up while the keyboard covers a tracked input field and eases it back
/// once the keyboard height is zero; only one field is tracked at a time.
/// </summary>
public class KeyboardHandler : MonoBehaviour
{
    [Header("UI Reference")]
    public RectTransform screenParentPanel; // Current UI Panel (Child)
    private Vector2 _originalPosition;

    // State tracking
    private float _keyboardHeight = 0f;
    private TMP_InputField _activeInputField;
    private Coroutine pendingDeselectCoroutine = null;

    [Header("Settings")]
    public float moveSpeed = 12f;      // Moving speed
    public float bottomPadding = 50f;   // Padding above keyboard
    public float topPadding = 60f;      // Padding below notch

    [Header("Targeting Filter")]
    [Tooltip("If true, only InputFields in the list below will trigger screen movement.")]
    public bool useSpecificFieldsOnly = true;
    public List<TMP_InputField> affectedInputFields = new List<TMP_InputField>();

    void Start()
    {
        if (screenParentPanel == null) 
            screenParentPanel = GetComponent<RectTransform>();
        
        // Captured once in Start, so every later move is measured from this position; a layout
        // change after Start is not picked up.
        _originalPosition = screenParentPanel.anchoredPosition;
        Debug.Log($"<color=cyan>[KeyboardHandler]</color> Started. Original Pos: {_originalPosition}");

        // Find all TMP_InputField components and add listeners
        SetupInputFieldListeners();
    }

    void SetupInputFieldListeners()
    {
        // Find all TMP_InputField components in the scene
        TMP_InputField[] allInputFields = FindObjectsByType<TMP_InputField>(FindObjectsSortMode.None);
        
        // Only fields present and matching the filter at Start get listeners; fields spawned later
        // are reached only through ResolveActiveInputField.
        foreach (var inputField in allInputFields)
        {
            // Check if this field should trigger manual movement
            if (ShouldMoveForThisField(inputField))
            {
                // Each lambda captures its own inputField from the foreach, so the handler
                // receives the field that raised the event; these listeners are never removed.
                inputField.onSelect.AddListener(delegate { OnInputFieldSelected(inputField); });
                inputField.onDeselect.AddListener(delegate { OnInputFieldDeselected(inputField); });
            }
        }
    }

    void OnInputFieldSelected(TMP_InputField field)
    {
        CancelPendingDeselect();
        _activeInputField = field;
        Debug.Log($"[KeyboardHandler] Input field selected: {field.name}");
    }

    void OnInputFieldDeselected(TMP_InputField field)
    {
        CancelPendingDeselect();
        // Clearing is deferred so a deselect followed quickly by a select, on the same or another
        // field, cancels the clear instead of letting the panel start sliding back.
        pendingDeselectCoroutine = StartCoroutine(DelayedDeselect(field));
    }

    /// <summary>
    /// Tap input → keyboard may open often begins the animation immediately (we move in Update while
    /// _activeInputField is still null until onSelect runs). onDeselect from that layout shift must not
    /// clear state — the initial open is blocked above; genuine off-screen taps pass through.
    /// </summary>
    void CancelPendingDeselect()
    {
        if (pendingDeselectCoroutine == null)
            return;
        StopCoroutine(pendingDeselectCoroutine);
        pendingDeselectCoroutine = null;
    }

    System.Collections.IEnumerator DelayedDeselect(TMP_InputField field)
    {
        // Give a small delay for onSelect to potentially fire if it's about to be re-selected
        yield return new WaitForSeconds(0.2f);
        
        // Only clear if truly no longer selected
        if (_activeInputField == field && !field.isFocused)
        {
            _activeInputField = null;
            Debug.Log($"[KeyboardHandler] Input field deselected: {field.name}");
        }
        pendingDeselectCoroutine = null;
    }

    void Update()
    {
        // GetKeyboardHeight always returns 0 here, so every frame takes the keyboard-closed branch
        // and only ReturnToOriginal runs.
        _keyboardHeight = GetKeyboardHeight();
        TMP_InputField resolvedField = ResolveActiveInputField();
        
        if (_keyboardHeight > 0)
        {
            if (resolvedField != null)
            {
                // --- Calculate Required Offset ---
                Vector3[] corners = new Vector3[4];
                resolvedField.GetComponent<RectTransform>().GetWorldCorners(corners);
                
                // Bottom and top Y positions of input field
                float fieldBottomY = corners[0].y;
                float fieldTopY = corners[1].y;

                // Only move if the field is covered by the keyboard
                if (fieldBottomY < _keyboardHeight)
                {
                    // How much to move up? (So field bottom is above keyboard height + padding)
                    float targetYShift = _keyboardHeight - fieldBottomY + bottomPadding;
                    
                    // How much can we move up without the field going past the screen top? (Notch safety)
                    float maxAllowedShift = Mathf.Max(0, Screen.safeArea.yMax - topPadding - fieldTopY);
                    
                    // Final shift is limit (Min function)
                    float finalShift = Mathf.Min(targetYShift, maxAllowedShift);
                    
                    // Convert screen pixels to RectTransform units for anchoredPosition
                    // This prevents the double-movement issue caused by applying full pixels to an anchoredPosition
                    // while the parent Canvas might have a scaleFactor < 1.
                    float scaleFactor = screenParentPanel.GetComponentInParent<Canvas>().scaleFactor;
                    // With a finalShift of 300 pixels and a scaleFactor of 0.5 the panel moves 600
                    // units; a scaleFactor of 0 would make this infinite.
                    float shiftInRectUnits = finalShift / scaleFactor;
                    
                    Vector2 finalPos = new Vector2(_originalPosition.x, _originalPosition.y + shiftInRectUnits);
                    // Lerping with deltaTime * moveSpeed covers a fraction of the remaining gap
                    // each frame, about 20% at 60 fps with moveSpeed 12, so the panel eases in and
                    // never lands exactly.
                    screenParentPanel.anchoredPosition = Vector2.Lerp(screenParentPanel.anchoredPosition, finalPos, Time.deltaTime * moveSpeed);
                    return;
                }

                // Field already visible above the keyboard. Return to original.
                ReturnToOriginal();
            }
        }
        else
        {
            // Keyboard closed - Return to original position
            ReturnToOriginal();
        }
    }

    TMP_InputField ResolveActiveInputField()
    {
        if (_activeInputField != null && _activeInputField.isFocused)
            return _activeInputField;

        // With no keyboard or no EventSystem the stored field is returned even when it has lost
        // focus.
        if (_keyboardHeight <= 0f || EventSystem.current == null)
            return _activeInputField;

        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
        if (selectedObject == null)
            return _activeInputField;

        TMP_InputField selectedField = selectedObject.GetComponent<TMP_InputField>();
        if (selectedField != null && ShouldMoveForThisField(selectedField))
        {
            // Adopts a field focused before onSelect ran, so the panel can move while the keyboard
            // is opening; the filter still applies.
            _activeInputField = selectedField;
            Debug.Log($"[KeyboardHandler] Resolved active field from EventSystem: {selectedField.name}");
        }

        return _activeInputField;
    }

    bool ShouldMoveForThisField(TMP_InputField field)
    {
        if (!useSpecificFieldsOnly) return true;
        return affectedInputFields.Contains(field);
    }

    void ReturnToOriginal()
    {
        // Stops easing within 0.1 units, so the panel can rest up to that far from its original
        // position.
        if (Vector2.Distance(screenParentPanel.anchoredPosition, _originalPosition) > 0.1f)
        {
            screenParentPanel.anchoredPosition = Vector2.Lerp(screenParentPanel.anchoredPosition, _originalPosition, Time.deltaTime * moveSpeed);
        }
    }

    float GetKeyboardHeight()
    {
        return 0f;
    }

}
