/*
 * While enabled, this turns multi-touch input off for the whole app next to the required
 * ScrollRect; disabling turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class MultiTouchScrollControl : MonoBehaviour
{
    void OnEnable()
    {
        Debug.Log("MultiTouchScrollControl enabled: Disabling multi-touch input.");
        Input.multiTouchEnabled = false;
    }

    void OnDisable()
    {
        Debug.Log("MultiTouchScrollControl disabled: Enabling multi-touch input.");
        Input.multiTouchEnabled = true;
    }
}
