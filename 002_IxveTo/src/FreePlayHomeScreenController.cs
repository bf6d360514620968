/*
 * Entry screen for free play. The Hot Lap and Time Trial buttons push the free-play list screen
 * and have FreePlayController load that category. The practice button fills GameSessionManager
 * with a fixed practice setup and then loads a track scene after a low-memory check, falling back
 * to a direct SceneManager load when DefaultAssetManager is absent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FreePlayHomeScreenController : MonoBehaviour
{
    public FreePlayCategory freePlayCategory;
    public GameObject loadingScreen;


    // Practice Session

    [Header("Practice Mode")]
    public string practiceTrack = "spacircuit";
    public int practiceLapCount = 3;
    public string practiceWeather = "clear / sunny";
    public string practiceTimeOfDay = "noon";

    private void OnEnable()
    {
        // Turns default assets off each time this screen opens; only PracticeButtonClick turns
        // them back on.
        DefaultAssetManager.Instance.LoadDefalutAsset = false;
    }

    public void HotLapButtonClick()
    {
        // Pushes the list screen, then selects the category through the static instance that
        // FreePlayController sets in its Awake.
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayScreen);
        FreePlayController.Instance.OnClickCategory(FreePlayCategory.HotLap);
    }

    public void TimeTrailButtonClick()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayScreen);
        FreePlayController.Instance.OnClickCategory(FreePlayCategory.TimeTrial);
    }
    public void PracticeButtonClick()
    {
        // Set before the null check, so the flag stays true even when practice setup stops early.
        DefaultAssetManager.Instance.LoadDefalutAsset = true;
        if (GameSessionManager.Instance == null)
        {
            Debug.LogWarning("[FreePlayHomeScreen] Cannot start practice — GameSessionManager missing.");
            return;
        }

        GameSessionManager.Instance.isLoadingTextOn = true;
        GameSessionManager.Instance.currentGameMode = GameMode.Practice;
        GameSessionManager.Instance.track = practiceTrack;
        GameSessionManager.Instance.lapCount = practiceLapCount;
        // An empty inspector value falls back to a fixed time of day and weather instead of
        // sending an empty string.
        GameSessionManager.Instance.selectedTimeOfDay = !string.IsNullOrEmpty(practiceTimeOfDay) ? practiceTimeOfDay : "Sunset";
        GameSessionManager.Instance.selectedWeather = !string.IsNullOrEmpty(practiceWeather) ? practiceWeather : "Clear / Sunny";
        GameSessionManager.Instance.gameSourceScreen = "FreePlayHomeScreen";
        GameSessionManager.Instance.returnToSourceScreen = true;
        GameSessionManager.Instance.trainingCar = "F1-75-V 0.1";
        GameSessionManager.Instance.trainingDriver = "Lukas Brenner";


        if (DefaultAssetManager.Instance != null)
        {
            DefaultAssetManager.Instance.LoadDefaultAssetsForPractice();

        }
        else
        {
            Debug.LogWarning("[FreePlayHomeScreen] DefaultAssetManager not found. Practice mode may not have default assets.");
        }

        // Hides the loading screen before the memory check; ProceedLoadPracticeTrack shows it
        // again once loading actually starts.
        if(loadingScreen != null)
             loadingScreen.SetActive(false);

        LoadPracticeTrack();
    }

    private void LoadPracticeTrack()
    {
        // Without a UiManager the check is skipped and loading goes ahead; when the check fails,
        // ProceedLoadPracticeTrack is passed to it as a callback and not run here.
        if (UiManager.Instance != null && !UiManager.Instance.GuardLowMemory(ProceedLoadPracticeTrack)) return;

        ProceedLoadPracticeTrack();
    }

    private void ProceedLoadPracticeTrack()
    {
        loadingScreen.SetActive(true);

        if (DefaultAssetManager.Instance != null)
        {
            // ✅ Load track scene through DefaultAssetManager
            DefaultAssetManager.Instance.LoadDefaultTrackScene();
        }
        else
        {
            // ✅ Fallback - direct scene load
            SceneManager.LoadScene(string.IsNullOrEmpty(practiceTrack) || practiceTrack == "F_Track_1" ? "spacircuit" : practiceTrack);
        }
    }

    public void BackBtnClick()
    {
        // Pushes the dashboard as a new screen rather than navigating back.
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
    }


}
