/*
 * Opens a native Windows share dialog through an external plugin, passing it the handle of the
 * active window.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public static class WindowsShareBridge
{
    [DllImport("WindowsShare", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ShowWindowsShare(System.IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern System.IntPtr GetActiveWindow();

    public static void Share()
    {
        // GetActiveWindow returns zero when the calling thread has no active window; the plugin is
        // then not called.
        System.IntPtr hwnd = GetActiveWindow();

        if (hwnd == System.IntPtr.Zero)
        {
            Debug.LogError("Windows Share: Could not get Unity window handle.");
            return;
        }

        Debug.Log("Windows Share: Opening native Windows Share UI.");
        ShowWindowsShare(hwnd);
    }
}

/// <summary>
/// Attach this to the Share button on Windows builds.
/// </summary>
public class WindowsShareButton : MonoBehaviour
{
    /// <summary>
    /// An instance method, so a UI button's click event can reach the static bridge.
    /// </summary>
    public void Share()
    {
        WindowsShareBridge.Share();
    }
}
