/*
 * Keeps one persistent instance that holds a platform label, set in Awake by GetPlatform, and
 * provides a static estimate of the screen diagonal in inches.
 */
using UnityEngine;

public class PlatformFinder : MonoBehaviour
{
    public static PlatformFinder Instance;
    public string platform;

    void Awake()
    {
        Debug.Log("[PlatformFinder]" + Application.persistentDataPath);
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            GetPlatform();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Divides the pixel sizes by dpi and takes √(w²+h²), using a fixed per-platform dpi when
    /// Screen.dpi reports 0. For example, 1080×1920 at 160 dpi gives about 13.8 inches.
    /// </summary>
    public static float DeviceDiagonalSizeInInches()
    {
        float dpi = Screen.dpi;
        if (dpi == 0f)
        {
            dpi = Application.platform == RuntimePlatform.IPhonePlayer ? 326f : 160f;
        }

        float screenWidth = Screen.width / dpi;
        float screenHeight = Screen.height / dpi;
        float diagonalInches = Mathf.Sqrt(screenWidth * screenWidth + screenHeight * screenHeight);
        return diagonalInches;
    }

    public void GetPlatform()
    {
        platform = "Windows PC";
        Debug.Log("[PlatformFinder] Platform detected: " + platform);
    }
}
