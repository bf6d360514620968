/*
 * Turns a notification's key/value data into navigation. Empty data and logged-out users are
 * ignored. Otherwise every pair is logged, and the 3D driver or car-garage objects are hidden when
 * their screens are active. It then opens the result screen for a tournament id found in the data,
 * or the tournament listing when there is none. NavigationDirector, GameSessionManager and the
 * CarDriverDownloadingUIScript found in Start must already exist, because they are dereferenced
 * without checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationDataHandler : MonoBehaviour
{
    public static NotificationDataHandler Instance;
    CarDriverDownloadingUIScript carDriverDownloadingUISCript;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    private void Start()
    {
        // Looked up once here; HandleNotificationData later uses it to hide the driver spawn
        // object and the garage cylinder.
        carDriverDownloadingUISCript = FindObjectOfType<CarDriverDownloadingUIScript>();
    }
    public void HandleNotificationData(IDictionary<string, string> data)
    {
        if (data.Count <= 0)
            return;

        if (string.IsNullOrEmpty(PlayerPrefs.GetString("user_id", "")))
        {
            Debug.Log("User not logged in. Ignoring notification tap navigation.");
            return;
        }

        Debug.Log("======= NOTIFICATION DATA =======");


        foreach (var item in data)
        {
            Debug.Log(item.Key + " : " + item.Value);
        }

        // The driver and car 3D objects are switched off before the new screen is pushed over
        // these screens.
        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
        {
            carDriverDownloadingUISCript.driverSpawnObject.SetActive(false);
        }
        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
        {
            carDriverDownloadingUISCript.carGarageCylinder.SetActive(false);
        }

        // A missing click_action leaves clickAction null, which falls to the default branch.
        data.TryGetValue("click_action", out string clickAction);

        // Both the slash and the plain form of click_action are accepted; any other value
        // still opens the tournament details when a tournament id is present.
        switch (clickAction)
        {
            case "/tournament_details":
            case "tournament_details":
                {
                    string tournamentId = GetTournamentId(data);
                    if (!string.IsNullOrEmpty(tournamentId))
                    {
                        OpenTournamentDetailScreen(tournamentId);
                        break;
                    }
                    // /tournament_details but no ID - fall back to listing
                    OpenTournamentScreen();
                    break;
                }

            case "/tournament_info":
            case "tournament_info":
                {
                    string tournamentId = GetTournamentId(data);
                    if (!string.IsNullOrEmpty(tournamentId))
                    {
                        OpenTournamentDetailScreen(tournamentId);
                        break;
                    }

                    OpenTournamentScreen();
                    break;
                }

            default:
                {
                    string tournamentId = GetTournamentId(data);
                    if (!string.IsNullOrEmpty(tournamentId))
                    {
                        OpenTournamentDetailScreen(tournamentId);
                        break;
                    }
                    OpenTournamentScreen();
                    break;
                }
        }
    }

    /// <summary>
    /// The snake_case key wins when it has a non-empty value, and an empty tournament_id falls
    /// through to tournamentId. Null is returned when neither key is present, which sends callers
    /// to the listing.
    /// </summary>
    private static string GetTournamentId(IDictionary<string, string> data)
    {
        if (data.TryGetValue("tournament_id", out string id) && !string.IsNullOrEmpty(id))
            return id;

        // Tolerate the camelCase variant of the key
        data.TryGetValue("tournamentId", out id);
        return id;
    }

    void OpenTournamentScreen()
    {
        Debug.Log("Open Tournament Screen");

        // The listing is pushed first, and the Tournament tab is highlighted afterwards only if a
        // BottomNavigationController is found in the scene.
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);

        BottomNavigationController bottomNav =
            FindAnyObjectByType<BottomNavigationController>();

        if (bottomNav != null)
            bottomNav.SetSelectedTab(BottomNavigationController.NavigationTab.Tournament);
    }
    void OpenTournamentDetailScreen(string tournamentId)
    {
        Debug.Log("Open Tournament Screen");
        Debug.Log("Tournament ID : " + tournamentId);
        // The tournament id and the Notification source tag are stored on GameSessionManager
        // before the push, so they are already set when viewResultScreen opens.
        GameSessionManager.Instance.tournamentID = tournamentId;
        GameSessionManager.Instance.viewResultNavigationSource = "Notification";
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        // ViewResult belongs to the Tournament tab, so highlight that tab now that the
        // screen is on top.
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        BottomNavigationController bottomNav =
            FindAnyObjectByType<BottomNavigationController>();

        if (bottomNav != null)
            bottomNav.SetSelectedTab(BottomNavigationController.NavigationTab.Tournament);
    }
    void OpenDashboardScreen()
    {
        Debug.Log("Open Dashboard Screen");

        NavigationDirector.Instance
            .PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
    }

}
