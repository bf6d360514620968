/*
 * Slides a UI panel upward while the on-screen keyboard covers the focused text field, and eases
 * it back once the keyboard is gone. Start records the panel's resting position and hooks select
 * and deselect events on qualifying TMP input fields; those handlers and a delayed-deselect
 * coroutine keep _activeInputField current. Each Update reads the keyboard height, resolves the
 * active field (falling back to the EventSystem selection), and lerps the panel toward a clamped
 * offset. After the keyboard hides, the return waits until no field is active and
 * keyboardHideDelay has passed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;

public class KeyboardHandlerForCreateProfile : MonoBehaviour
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

    [Header("Keyboard Transition")]
    [Tooltip("Delay before moving screen back when keyboard briefly disappears.")]
    public float keyboardHideDelay = 0.25f;
    private float keyboardHideTimer = 0f;

    void Start()
    {
        if (screenParentPanel == null)
            screenParentPanel = GetComponent<RectTransform>();

        // Captured once; every target is this value plus an upward offset, and ReturnToOriginal
        // eases back to it.
        _originalPosition = screenParentPanel.anchoredPosition;
        Debug.Log($"<color=cyan>[KeyboardHandler]</color> Started. Original Pos: {_originalPosition}");

        // Find all TMP_InputField components and add listeners
        SetupInputFieldListeners();
    }

    void SetupInputFieldListeners()
    {
        // Find all TMP_InputField components in the scene
        TMP_InputField[] allInputFields = FindObjectsByType<TMP_InputField>(FindObjectsSortMode.None);

        // Only fields that exist when Start runs get listeners; later fields can still become
        // active through the EventSystem fallback in ResolveActiveInputField, but only while the
        // keyboard height is above zero.
        foreach (var inputField in allInputFields)
        {
            // Check if this field should trigger manual movement
            if (ShouldMoveForThisField(inputField))
            {
                // In C# 5 and later, foreach gives each pass its own inputField, so each listener
                // reports its own field.
                inputField.onSelect.AddListener(delegate { OnInputFieldSelected(inputField); });
                inputField.onDeselect.AddListener(delegate { OnInputFieldDeselected(inputField); });
            }
        }
    }

    void OnInputFieldSelected(TMP_InputField field)
    {
        CancelPendingDeselect();
        _activeInputField = field;
    }

    void OnInputFieldDeselected(TMP_InputField field)
    {
        CancelPendingDeselect();
        // The deselect is deferred by 0.2 s; a select arriving within that window cancels it, so
        // moving between fields does not drop the active field.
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
        yield return new WaitForSeconds(0.2f);
        // Clears only if no other field has since become active and this one has really lost
        // focus.
        if (_activeInputField == field && !field.isFocused)
            _activeInputField = null;
        pendingDeselectCoroutine = null;
    }

    void Update()
    {
        _keyboardHeight = GetKeyboardHeight();
        TMP_InputField resolvedField = ResolveActiveInputField();

        if (_keyboardHeight > 0)
        {
            // Reset so that the next hide starts counting from zero.
            keyboardHideTimer = 0f;

            if (resolvedField != null)
            {
                // --- Calculate Required Offset ---
                Vector3[] corners = new Vector3[4];
                resolvedField.GetComponent<RectTransform>().GetWorldCorners(corners);

                float fieldBottomY = corners[0].y;
                float fieldTopY = corners[1].y;

                // Corner 0 is bottom-left and corner 1 is top-left. Example: keyboard 800, field
                // bottom 300 and top 380, bottomPadding 50 gives a target of 550; safeArea top
                // 2400 and topPadding 60 cap it at 2400 - 60 - 380 = 1960, so 550 is used. With
                // scaleFactor 2 that becomes 275 units.
                if (fieldBottomY < _keyboardHeight)
                {
                    float targetYShift = _keyboardHeight - fieldBottomY + bottomPadding;
                    float maxAllowedShift = Mathf.Max(0, Screen.safeArea.yMax - topPadding - fieldTopY);
                    float finalShift = Mathf.Min(targetYShift, maxAllowedShift);

                    float scaleFactor = screenParentPanel.GetComponentInParent<Canvas>().scaleFactor;
                    float shiftInRectUnits = finalShift / scaleFactor;

                    Vector2 finalPos = new Vector2(_originalPosition.x, _originalPosition.y + shiftInRectUnits);
                    // Each frame covers a fraction of the remaining gap (12 × 0.016 ≈ 0.19), which
                    // eases out; Lerp clamps factors above 1 to a direct snap.
                    screenParentPanel.anchoredPosition = Vector2.Lerp(screenParentPanel.anchoredPosition, finalPos, Time.deltaTime * moveSpeed);
                    return;
                }

                // The field already sits above the keyboard.
                ReturnToOriginal();
            }
        }
        else
        {
            // Keyboard closed - return after delay (handle keyboard transition)
            if (_activeInputField == null)
            {
                // The timer advances only while no field is active; a still-active field holds the
                // panel in place during a brief keyboard hide.
                keyboardHideTimer += Time.deltaTime;
                if (keyboardHideTimer >= keyboardHideDelay)
                    ReturnToOriginal();
            }
            else
            {
                keyboardHideTimer = 0f;
            }
        }
    }

    TMP_InputField ResolveActiveInputField()
    {
        // A focused active field wins; otherwise a qualifying EventSystem selection is adopted. A
        // non-qualifying selection leaves the previous value to be returned.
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
        }

        return _activeInputField;
    }

    bool ShouldMoveForThisField(TMP_InputField field)
    {
        if (!useSpecificFieldsOnly) return true;
        // With the filter on and an empty list, no field qualifies.
        return affectedInputFields.Contains(field);
    }

    void ReturnToOriginal()
    {
        // The 0.1 threshold ends the easing; a remainder smaller than that is left in place.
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
