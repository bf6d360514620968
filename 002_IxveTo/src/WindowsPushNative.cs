/*
 * Wraps the native WindowsPushBridge library, which supplies a push channel URI and the payload
 * the app was launched with. RequestChannelAsync turns the native callback into a Task, and only
 * one pending request is held at a time.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;
using AOT;

internal static class WindowsPushNative
{
    private static TaskCompletionSource<string> _pendingChannelRequest;

    private delegate void ChannelCallback(IntPtr channelUriUtf8, IntPtr errorUtf8);

    /// <summary>
    /// Held in a static field so the delegate passed to native code is not garbage collected while
    /// the callback is outstanding.
    /// </summary>
    private static readonly ChannelCallback _channelCallback = OnChannelResult;

    [DllImport("WindowsPushBridge", EntryPoint = "WindowsPush_RequestChannelAsync")]
    private static extern void WindowsPush_RequestChannelAsync(ChannelCallback callback);

    [DllImport("WindowsPushBridge", EntryPoint = "WindowsPush_GetLaunchActivationPayload")]
    private static extern IntPtr WindowsPush_GetLaunchActivationPayload();

    public static Task<string> RequestChannelAsync()
    {
        _pendingChannelRequest = new TaskCompletionSource<string>();
        WindowsPush_RequestChannelAsync(_channelCallback);
        return _pendingChannelRequest.Task;
    }

    public static string GetLaunchActivationPayload()
    {
        return PtrToUtf8String(WindowsPush_GetLaunchActivationPayload());
    }

    /// <summary>
    /// The attribute lets AOT builds marshal this static method as a native callback.
    /// </summary>
    [MonoPInvokeCallback(typeof(ChannelCallback))]
    private static void OnChannelResult(IntPtr channelUriUtf8, IntPtr errorUtf8)
    {
        // The pending request is taken and cleared first, so any later callback is ignored. A
        // reported error completes the task with null instead of faulting it.
        TaskCompletionSource<string> pending = _pendingChannelRequest;
        _pendingChannelRequest = null;
        if (pending == null)
        {
            return;
        }

        string error = PtrToUtf8String(errorUtf8);
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError("[WindowsPushNative] Channel request failed: " + error);
            pending.TrySetResult(null);
            return;
        }

        pending.TrySetResult(PtrToUtf8String(channelUriUtf8));
    }

    private static string PtrToUtf8String(IntPtr ptr)
    {
        if (ptr != IntPtr.Zero)
        {
            return Marshal.PtrToStringUTF8(ptr);
        }
        return null;
    }
}
