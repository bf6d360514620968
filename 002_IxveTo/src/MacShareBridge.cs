using System.Runtime.InteropServices;
using UnityEngine;

public static class MacShareBridge
{
#if UNITY_STANDALONE_OSX || UNITY_EDITOR_OSX
    [DllImport("__Internal")]
    private static extern void MacShare_ShowShare(
        string subject,
        string text,
        string url
    );

    public static void Share(string subject, string text, string url)
    {
        MacShare_ShowShare(subject, text, url);
    }
#else
    public static void Share(string subject, string text, string url)
    {
        Debug.Log("Mac Share is available only in a macOS Standalone build.");
    }
#endif
}
