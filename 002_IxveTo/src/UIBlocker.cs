/*
 * A single static flag shared by all code, starting false.
 */
using UnityEngine;

public class UIBlocker : MonoBehaviour
{
    public static bool IsPopupOpen = false;
}
