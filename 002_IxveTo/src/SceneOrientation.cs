/*
 * Sets the window mode or screen orientation once per scene, in Awake. On Windows and macOS
 * players and editors it only picks a fullscreen mode: a maximized window for the main menu scene
 * and a fullscreen window otherwise. On other platforms the main menu is locked to portrait. Every
 * other scene is locked to landscape left and then opened to auto-rotation between both landscape
 * sides ten real-time seconds later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneOrientation : MonoBehaviour
{
    public enum OrientationType
    {
        Portrait,
        LandscapeLeft,
        LandscapeRight,
        LandscapeAuto // Supports both landscape directions
    }

    private OrientationType orientation;

    void Awake()
    {
        // Desktop only fullscreen
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            // The scene is matched by its exact name, so any other name takes the
            // fullscreen-window branch.
            Screen.fullScreenMode = SceneManager.GetActiveScene().name == "MainMenuScene"
                ? FullScreenMode.MaximizedWindow 
                : FullScreenMode.FullScreenWindow;
            return;
        }

        if (SceneManager.GetActiveScene().name == "MainMenuScene")
        {
            ApplyOrientation(OrientationType.Portrait);
            return;
        }
        else
        {
            ApplyOrientation(OrientationType.LandscapeLeft);

            // Start the coroutine to change to LandscapeAuto after 10 seconds
            StartCoroutine(SetLandscapeAutoAfterFrames());
        }
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the switch still happens while the game is
    /// paused; if this object is disabled or destroyed first, the coroutine stops and the
    /// landscape-left lock stays.
    /// </summary>
    private IEnumerator SetLandscapeAutoAfterFrames()
    {
        // Wait for 10 seconds
        yield return new WaitForSecondsRealtime(10);

        // Change orientation to LandscapeAuto
        ApplyOrientation(OrientationType.LandscapeAuto);
    }

    private void ApplyOrientation(OrientationType orientationType)
    {
        // Each case sets all four autorotate flags before the orientation, so nothing allowed by
        // an earlier call carries over.
        switch (orientationType)
        {
            case OrientationType.Portrait:
                // Supports portrait auto-rotation
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = false;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.orientation = ScreenOrientation.Portrait;
                break;

            case OrientationType.LandscapeLeft:
                // Supports landscape left only
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                break;

            case OrientationType.LandscapeRight:
                // Supports landscape right only
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.orientation = ScreenOrientation.LandscapeRight;
                break;

            case OrientationType.LandscapeAuto:
                // Supports both landscape directions
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                // AutoRotation lets the device turn only to the sides whose flags are true, here
                // the two landscape ones.
                Screen.orientation = ScreenOrientation.AutoRotation;
                break;
        }
    }
}
