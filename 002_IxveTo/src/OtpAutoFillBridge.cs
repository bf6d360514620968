/*
 * Creates, before the first scene loads, a persistent GameObject with a fixed name, so native code
 * can reach OnOtpReceived by object and method name. Incoming text is reduced to a 6-digit code
 * and passed on through the static OtpReceived event. The listening helpers do nothing outside
 * mobile builds.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Receives OTP text from native code and forwards the extracted 6-digit OTP to listeners.
/// </summary>
public class OtpAutoFillBridge : MonoBehaviour
{
    public const string GameObjectName = "OtpAutoFillBridge";
    public const string CallbackMethod = "OnOtpReceived";

    public static OtpAutoFillBridge Instance { get; private set; }
    public static event Action<string> OtpReceived;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        EnsureInstance();
    }

    /// <summary>
    /// If an object with this name exists but lacks the component, a second object with the same
    /// name is created. DontDestroyOnLoad keeps the new object across scene changes.
    /// </summary>
    public static void EnsureInstance()
    {
        if (Instance != null)
            return;

        GameObject existing = GameObject.Find(GameObjectName);
        if (existing != null)
        {
            Instance = existing.GetComponent<OtpAutoFillBridge>();
            if (Instance != null)
                return;
        }

        GameObject go = new GameObject(GameObjectName);
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<OtpAutoFillBridge>();
    }

    /// <summary>Call when OTP UI opens.</summary>
    public static void StartListening()
    {
        if (!Application.isMobilePlatform || Application.isEditor)
            return;

        EnsureInstance();
    }

    /// <summary>Call when OTP UI closes.</summary>
    public static void StopListening()
    {
        if (!Application.isMobilePlatform || Application.isEditor)
            return;
    }

    public static void ApplyNativeAutofillHint()
    {
        if (!Application.isMobilePlatform || Application.isEditor)
            return;
    }

    /// <summary>
    /// Tries three patterns in turn. First it looks for a standalone run of exactly length digits:
    /// "Code 123456 ok" gives "123456". Next it takes the first length digits of any run:
    /// "abc1234567" gives "123456". Finally it joins all digits and truncates them: "12-34-56"
    /// gives "123456". A result shorter than length is still returned, so "12 34" gives "1234".
    /// </summary>
    public static string ExtractOtpDigits(string raw, int length)
    {
        if (string.IsNullOrEmpty(raw) || length <= 0)
            return "";

        Match match = Regex.Match(raw, $@"\b(\d{{{length}}})\b");
        if (match.Success)
            return match.Groups[1].Value;

        match = Regex.Match(raw, $@"(\d{{{length}}})");
        if (match.Success)
            return match.Groups[1].Value;

        string digits = new string(raw.Where(char.IsDigit).ToArray());
        return digits.Length >= length ? digits.Substring(0, length) : digits;
    }

    /// <summary>Called by Android native code via UnitySendMessage.</summary>
    public void OnOtpReceived(string message)
    {
        // Only an empty result is rejected, so a code with fewer than 6 digits is still raised to
        // listeners.
        string otp = ExtractOtpDigits(message, 6);
        if (string.IsNullOrEmpty(otp))
        {
            Debug.LogWarning("[OTP AutoFill] Could not extract OTP from: " + message);
            return;
        }

        Debug.Log("[OTP AutoFill] OTP received from SMS/system.");
        OtpReceived?.Invoke(otp);
    }

    private void OnDestroy()
    {
        // Clearing the static reference lets EnsureInstance build a new object later.
        if (Instance == this)
            Instance = null;
    }
}
