using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Like KeyboardHandler, but ShouldMoveScreen decides whether to move, the target position gets an
/// extra 100 units upward, and a field that needs no move leaves the panel where it is instead of
/// returning it.
/// </summary>
public class KeyboardHandlerForEditProfile : MonoBehaviour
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
        
        _originalPosition = screenParentPanel.anchoredPosition;
        Debug.Log($"<color=cyan>[KeyboardHandler]</color> Started. Original Pos: {_originalPosition}");

        // Find all TMP_InputField components and add listeners
        SetupInputFieldListeners();
    }

    void SetupInputFieldListeners()
    {
        // Find all TMP_InputField components in the scene
        TMP_InputField[] allInputFields = FindObjectsByType<TMP_InputField>(FindObjectsSortMode.None);
        
        foreach (var inputField in allInputFields)
        {
            // Check if this field should trigger manual movement
            if (ShouldMoveForThisField(inputField))
            {
                // Listeners are added once at Start and never removed; fields outside the filter
                // at that moment get none.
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
        // The deferred clear lets a quick reselect keep the field active and the panel raised.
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
        // GetKeyboardHeight always returns 0, so this variant also only ever returns to the
        // original position.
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
                // Both values are world-space Y, while ShouldMoveScreen tests screen-space Y; the
                // two match only when world units equal pixels, as under a Screen Space Overlay
                // canvas.
                float fieldTopY = corners[1].y;

                // Only move if the field is actually obscured by the keyboard and not already near the very top.
                if (ShouldMoveScreen(resolvedField))
                {
                    // How much to move up? (So field bottom is above keyboard height + padding)
                    float targetYShift = _keyboardHeight - fieldBottomY + bottomPadding;
                    
                    // How much can we move up without the field going past the screen top? (Notch safety)
                    float maxAllowedShift = Mathf.Max(0, Screen.safeArea.yMax - topPadding - fieldTopY);
                    
                    // Final shift is limit (Min function)
                    float finalShift = Mathf.Min(targetYShift, maxAllowedShift);
                    
                    // Convert screen pixels to RectTransform units for anchoredPosition
                    float scaleFactor = screenParentPanel.GetComponentInParent<Canvas>().scaleFactor;
                    float shiftInRectUnits = finalShift / scaleFactor;
                    
                    // Extra 100f shift upwards
                    Vector2 finalPos = new Vector2(_originalPosition.x, _originalPosition.y + shiftInRectUnits + 100f);
                    screenParentPanel.anchoredPosition = Vector2.Lerp(screenParentPanel.anchoredPosition, finalPos, Time.deltaTime * moveSpeed);
                    return;
                }
            }
        }
        else
        {
            // Keyboard closed - Return to original position
            ReturnToOriginal();
        }
    }

    /// <summary>
    /// Determines if the screen should be moved to accommodate the keyboard.
    /// Prevents unnecessary movement when the field is already visible or already near the top.
    /// </summary>
    bool ShouldMoveScreen(TMP_InputField inputField)
    {
        Canvas canvas = inputField.GetComponentInParent<Canvas>();
        // Overlay canvases take a null camera in WorldToScreenPoint; other render modes use the
        // canvas worldCamera.
        Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        
        Vector3[] corners = new Vector3[4];
        inputField.GetComponent<RectTransform>().GetWorldCorners(corners);
        
        // Convert corner world positions to screen positions (pixels)
        float fieldBottomY = RectTransformUtility.WorldToScreenPoint(cam, corners[0]).y;
        float fieldTopY = RectTransformUtility.WorldToScreenPoint(cam, corners[1]).y;
        
        // Refresh keyboard height
        float currentKbHeight = GetKeyboardHeight();

        // 1. Keyboard Visibility Check:
        // If the field's bottom is already above the keyboard's height, 
        // it is fully visible and no movement is needed.
        if (fieldBottomY >= currentKbHeight) 
        {
            return false; 
        }

        // 2. Notch Safety Check:
        // If the field is already at the very top of the screen (below the notch), 
        // we don't need to move it further up.
        float notchBuffer = 100f; // Small buffer for the notch area
        // A field whose top is within 100 pixels of the safe-area top is left where it is; with
        // safeArea.yMax 2400 that is any top at 2300 or above.
        if (fieldTopY >= Screen.safeArea.yMax - notchBuffer)
        {
            return false;
        }

        return true;
    }

    TMP_InputField ResolveActiveInputField()
    {
        if (_activeInputField != null && _activeInputField.isFocused)
            return _activeInputField;

        if (_keyboardHeight <= 0f || EventSystem.current == null)
            return _activeInputField;

        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
        if (selectedObject == null)
            return _activeInputField;

        TMP_InputField selectedField = selectedObject.GetComponent<TMP_InputField>();
        if (selectedField != null && ShouldMoveForThisField(selectedField))
        {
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
        if (Vector2.Distance(screenParentPanel.anchoredPosition, _originalPosition) > 0.1f)
        {
            // Moves a fraction of the remaining distance each frame and stops within 0.1 units of
            // the start.
            screenParentPanel.anchoredPosition = Vector2.Lerp(screenParentPanel.anchoredPosition, _originalPosition, Time.deltaTime * moveSpeed);
        }
    }

    float GetKeyboardHeight()
    {
        return 0f;
    }

}
