/*
 * Keeps one pending login error in static fields and maps an error code plus text to a message for
 * the player. SetError stores both and raises the flag HasError reports, while ClearError resets
 * all three. GetUserFriendlyErrorMessage reads none of the stored state, so callers pass the code
 * and text in.
 */
using UnityEngine;

public static class MultiDeviceLoginErrorData
{
    private static short _errorCode;
    private static string _errorMessage;
    private static bool _hasError = false;

    public static void SetError(short errorCode, string errorMessage)
    {
        _errorCode = errorCode;
        _errorMessage = errorMessage;
        _hasError = true;
    }

    public static bool HasError()
    {
        return _hasError;
    }

    public static void ClearError()
    {
        _errorCode = 0;
        _errorMessage = string.Empty;
        _hasError = false;
    }
    
    /// <summary>
    /// Converts PUN error code into user-friendly message
    /// </summary>
    public static string GetUserFriendlyErrorMessage(short errorCode, string errorMessage)
    {
        if (errorCode == 32746)
        {
            return "You have logged in with another device. You cannot play the game on multiple devices simultaneously.";
        }
        else if (errorCode == 32766)
        {
            return "Cannot join the game. The game has been closed.";
        }
        else if (!string.IsNullOrEmpty(errorMessage))
        {
            // The two codes are checked first. Only when neither matches is the text lowercased
            // and scanned. Because && binds tighter than ||, "already joined" or any text holding
            // both "already" and "room" (e.g. "Already in Room") gives the multi-device message.
            string lowerMsg = errorMessage.ToLower();
            
            // Handle both re-join and new-join error scenarios
            if (lowerMsg.Contains("already joined") || lowerMsg.Contains("already") && lowerMsg.Contains("room"))
            {
                return "You have logged in with another device. You cannot play the game on multiple devices simultaneously.";
            }
            else if (lowerMsg.Contains("closed"))
            {
                return "Cannot join the game. The game has been closed.";
            }
        }
        
        // Any other code with a null, empty or unmatched message ends here.
        return "Unable to join the game. Please try again later.";
    }
}
