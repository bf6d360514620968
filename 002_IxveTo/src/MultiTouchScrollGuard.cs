/*
 * Turns multi-touch input off globally while enabled and back on when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiTouchScrollGuard : MonoBehaviour
{
    void OnEnable()
    {
        Input.multiTouchEnabled = false;
    }
    void OnDisable()
    {
        Input.multiTouchEnabled = true;
    }
}
