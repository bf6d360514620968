/*
 * Polls every touch each frame and turns hits on four on-screen rectangles into press and release
 * calls on an InputSystem. Update rebuilds all four states from scratch, so a control stays
 * pressed only while some touch is inside it. ApplyInputs then sends either the down or the up
 * call for every control, every frame.
 */
using UnityEngine;

public class MobileRacingTouchInput : MonoBehaviour
{
    public IxveTo.InputSystem inputSystem;

    [Header("UI Button References")]
    public RectTransform throttleBtn;
    public RectTransform brakeBtn;
    public RectTransform leftBtn;
    public RectTransform rightBtn;

    void Update()
    {
        // With no input system assigned, nothing is sent this frame.
        if (inputSystem == null) return;

        // Tracking active states locally before pushing to inputSystem
        bool isThrottling = false;
        bool isBraking = false;
        bool isLeft = false;
        bool isRight = false;

        // Process all active multi-touches
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Canceled)
                continue; // Ignore cancelled touches

            Vector2 screenPos = touch.position;

            // The checks are independent, so several fingers, or one touch over overlapping
            // rectangles, can hold throttle and brake, or both steering directions, at the same
            // time.
            if (IsPointInRT(screenPos, throttleBtn)) isThrottling = true;
            if (IsPointInRT(screenPos, brakeBtn)) isBraking = true;
            if (IsPointInRT(screenPos, leftBtn)) isLeft = true;
            if (IsPointInRT(screenPos, rightBtn)) isRight = true;
        }

        // Apply states dynamically
        ApplyInputs(isThrottling, isBraking, isLeft, isRight);
    }

    private bool IsPointInRT(Vector2 screenPoint, RectTransform rt)
    {
        if (rt == null) return false;
        // A null camera is the argument Unity expects for a Screen Space Overlay canvas.
        return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPoint, null);
    }

    private void ApplyInputs(bool throttle, bool brake, bool left, bool right)
    {
        // Throttle
        if (throttle) inputSystem.AccelDown(); 
		else inputSystem.AccelUp();

        // Brake
        if (brake) inputSystem.BrakeDown();
        else inputSystem.BrakeUp();

        // Steer Left
        if (left) inputSystem.LeftDown();
        else inputSystem.LeftUp();

        // Steer Right
        if (right) inputSystem.RightDown();
        else inputSystem.RightUp();
    }
}
