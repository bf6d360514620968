/*
 * Forwards pointer events on one UI button to the InputSystem action chosen by buttonFunction: a
 * down call on press, an up call on release or when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using IxveTo;

public class MobileTouchButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public enum ButtonType { Left, Right, Throttle, Brake, HandBrake }
    public ButtonType buttonFunction;

    public InputSystem inputSystem;

    public void OnPointerDown(PointerEventData eventData)
    {
        SendInput(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        SendInput(false);
    }

    // Safety in case user drags finger off the button without lifting
    public void OnPointerExit(PointerEventData eventData)
    {
        // The control is released even while the finger stays down. It is not pressed again if the
        // finger slides back onto the button, because only a new press re-engages it.
        SendInput(false);
    }

    private void SendInput(bool isDown)
    {
        // Nothing is sent while inputSystem is unassigned.
        if (inputSystem == null) return;

        switch (buttonFunction)
        {
            case ButtonType.Left:  if (isDown) inputSystem.LeftDown();  else inputSystem.LeftUp();  break;
            case ButtonType.Right: if (isDown) inputSystem.RightDown(); else inputSystem.RightUp(); break;
            case ButtonType.Throttle: if (isDown) inputSystem.AccelDown(); else inputSystem.AccelUp(); break;
            case ButtonType.Brake: if (isDown) inputSystem.BrakeDown(); else inputSystem.BrakeUp(); break;
            case ButtonType.HandBrake: if (isDown) inputSystem.HandBrakeDown(); else inputSystem.HandBrakeUp(); break;
        }
    }
}
