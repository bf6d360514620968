using UnityEngine;

/// <summary>
/// Only logs focus and quit changes; it takes no other action.
/// </summary>
public class UnityLifecycleTracker : MonoBehaviour
{
    private static UnityLifecycleTracker instance;

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // This happens when Flutter is in focus or Unity is minimized
            Debug.Log("<color=yellow>[LIFECYCLE]</color> Unity is now PAUSED (Flutter Dashboard is likely visible)");
        }
        else
        {
            // This happens when Unity comes back to the screen
            Debug.Log("<color=green>[LIFECYCLE]</color> Unity is now RESUMED (User is back in Game)");
        }
    }

    void OnApplicationQuit()
    {
        // This ONLY happens when the .exe is being KILLED
        Debug.Log("<color=red>[LIFECYCLE]</color> Unity Process is actually KILLING/QUITTING");
    }
}
