using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;

public class MenuPopupController : MonoBehaviour
{
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    [Header("Menu Profile Details")]
    public Image playerProfileIcon;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI playerDisplayIdText;
    public TextMeshProUGUI countryText;
    public Image countryImage;
    private NavigationDirector.UIScreen openedFromScreen;
    public ScrollRect overallScroll;
    public GameObject countryParent;
    public TextMeshProUGUI unreadNotificationCountText;
    public GameObject defaultPlayerProfile;

    [Header("Notification Badge")]
    [SerializeField] private float notificationBadgeMinSize = 60f;
    [SerializeField] private float notificationBadgeHorizontalPadding = 30f;

    [Header("Animation Settings")]
    [SerializeField] private RectTransform menuPanelRect;
    [SerializeField] private float animationDuration = 0.25f;
    private Coroutine animationCoroutine;
    private string lastLoadedAvatarUrl;

    // =========================
    // START
    // =========================
    private void Start()
    {
       
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();

        if (menuPanelRect == null)
        {
            menuPanelRect = GetComponent<RectTransform>();
        }
       
    }

    // =========================
    // OPEN MENU
    // =========================
    private void OnEnable()
    {
        if (NavigationDirector.Instance != null)
        {
            openedFromScreen = NavigationDirector.Instance.GetCurrentScreen();
        }

        overallScroll.verticalNormalizedPosition = 1f;
        SetMenuProfileDetails();

        TriggerSlideAnimation(0f, null);
    }

    // =========================
    // BACK PRESS CLOSE
    // =========================
    private void Update()
    {
        if (NavigationDirector.Instance == null)
            return;

        if (NavigationDirector.Instance.GetCurrentScreen() != openedFromScreen)
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
        }
    }

    // =========================
    // SET PROFILE DATA
    // =========================
    public void SetMenuProfileDetails()
    {
        if (GameSessionManager.Instance == null)
            return;

        if (playerNameText != null)
        {
            playerNameText.text = CapitalizeFirstLetter(GameSessionManager.Instance.menuPlayerName);
        }

        if (teamNameText != null)
        {
            var teamName = GameSessionManager.Instance?.menuTeamName;

            Debug.Log("Team Name Value: '" + teamName + "'");

            if (string.IsNullOrWhiteSpace(teamName))
            {
                Debug.Log("Team name is empty. Disabling TeamNameParent.");
                teamNameText.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                Debug.Log("Team name found. Enabling TeamNameParent.");
                teamNameText.transform.parent.gameObject.SetActive(true);
                teamNameText.text = teamName;
            }
        }
        else
        {
            Debug.LogError("Team Name Text reference is NULL!");
        }

        if (playerDisplayIdText != null)
        {
            playerDisplayIdText.text = string.IsNullOrEmpty(GameSessionManager.Instance.menuPlayerDisplayID) ?
                "ID : -" : $"ID : {GameSessionManager.Instance.menuPlayerDisplayID}";
        }

        if (countryText != null)
        {
            bool hasCountry = !string.IsNullOrWhiteSpace(GameSessionManager.Instance.menuCountryCode);

            countryParent.SetActive(hasCountry);

            if (hasCountry)
            {
                countryText.text = GameSessionManager.Instance.menuCountryCode;
                countryImage.sprite = GameSessionManager.Instance.menuCountryImage;
            }

        }

        string avatarR = GameSessionManager.Instance.menuAvatarURL;
        if (playerProfileIcon != null && !string.IsNullOrEmpty(avatarR) &&
            ImageDownloader.Instance != null)
        {
            defaultPlayerProfile.SetActive(false);
            playerProfileIcon.GetComponent<Image>().enabled = true;
            if (avatarR != lastLoadedAvatarUrl)
            {
                lastLoadedAvatarUrl = avatarR;
                ImageDownloader.Instance.DownloadImage(avatarR, playerProfileIcon);
            }
        }
        else
        {
            lastLoadedAvatarUrl = null;
            defaultPlayerProfile.SetActive(true);
            playerProfileIcon.GetComponent<Image>().enabled = false;
        }

        if (unreadNotificationCountText != null)
        {
            int count = GameSessionManager.Instance.menuUnreadNotificationCount;
            unreadNotificationCountText.transform.parent.gameObject.SetActive(count > 0);
            if (count > 0)
            {
                unreadNotificationCountText.text = count.ToString();
                ResizeNotificationBadge();
            }
        }
    }

    private void ResizeNotificationBadge()
    {
        RectTransform badgeContainer = unreadNotificationCountText.transform.parent as RectTransform;
        if (badgeContainer == null) return;

        unreadNotificationCountText.textWrappingMode = TextWrappingModes.NoWrap;
        unreadNotificationCountText.ForceMeshUpdate();

        Vector2 preferredValues = unreadNotificationCountText.GetPreferredValues();
        float textWidth = preferredValues.x;

        float finalWidth = Mathf.Max(notificationBadgeMinSize, textWidth + notificationBadgeHorizontalPadding);
        badgeContainer.sizeDelta = new Vector2(finalWidth, notificationBadgeMinSize);

        RectTransform textRect = unreadNotificationCountText.rectTransform;
        textRect.sizeDelta = new Vector2(finalWidth - notificationBadgeHorizontalPadding, textRect.sizeDelta.y);
    }

    private string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        text = text.Trim();

        if (text.Length == 1)
            return char.ToUpper(text[0]).ToString();

        return char.ToUpper(text[0]) + text.Substring(1);
    }

    // =========================
    // ANIMATION LOGIC
    // =========================
    private void TriggerSlideAnimation(float targetX, Action onCompleteAction)
    {
        if (animationCoroutine != null) StopCoroutine(animationCoroutine);
        animationCoroutine = StartCoroutine(SlideRoutine(targetX, onCompleteAction));
    }

    private IEnumerator SlideRoutine(float targetX, Action onCompleteAction)
    {
        if (menuPanelRect != null)
        {
            Vector2 startPos = menuPanelRect.anchoredPosition;
            Vector2 targetPos = new Vector2(targetX, startPos.y);
            float elapsedTime = 0f;

            while (elapsedTime < animationDuration)
            {
                elapsedTime += Time.unscaledDeltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsedTime / animationDuration);
                menuPanelRect.anchoredPosition = Vector2.Lerp(startPos, targetPos, t);
                yield return null;
            }
            menuPanelRect.anchoredPosition = targetPos;
        }

        onCompleteAction?.Invoke();
    }

    public void OnClickProfile()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Profile;
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
        });
    }


    public void OnClickShareBtn()
    {
        Debug.Log("========== SHARE BUTTON CLICKED ==========");
        Debug.Log("Current platform: " + Application.platform.ToString());

#if UNITY_ANDROID
        Debug.Log("Android detected. Using Android share.");
        AndroidShareButton androidShare = FindAnyObjectByType<AndroidShareButton>();
        if (androidShare != null)
        {
            Debug.Log("AndroidShareButton FOUND in scene.");
            androidShare.Share();
        }
        else
        {
            Debug.LogError("AndroidShareButton NOT FOUND in scene.");
        }
#endif

#if UNITY_STANDALONE_WIN
        Debug.Log("Windows Standalone detected.");
        WindowsShareButton windowsShare = FindAnyObjectByType<WindowsShareButton>();
        if (windowsShare != null)
        {
            Debug.Log("WindowsShareButton FOUND in scene.");
            windowsShare.Share();
        }
        else
        {
            Debug.LogError("WindowsShareButton NOT FOUND in scene.");
        }
#endif
    }

    public void OnClickFAQ()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            Application.OpenURL("https://storage.googleapis.com/example-bucket/FAQ/Faq.html");
        });
    }

    public void OnClickNewsAndUpdates()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.newsAndUpdateScreen);
        });
    }

    public void OnClickContacSupport()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.contactusPopup);
        });
    }

    public void OnClickFollowUs()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.followUsPopup);
        });
    }

    public void OnClickCommunityPopUpOpen()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.CommunityPopUp);
        });
    }

    public void OnClickSettings()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.settingScreen);
        });
    }

    public void OnClickSwitchOrganizer()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null)
            {
                NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.switchOrganizerPopup);
            }
                
        });
    }

    // =========================
    // CLOSE BUTTON
    // =========================
    public void OnClickClose()
    {
        CloseMenu();
    }

    void CloseMenu()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
        });
    }

    // =========================
    // NAVIGATION ITEMS
    // =========================
    public void GotoTournamentClick()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        });
    }

    public void GotoLeaderboardClick()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Leaderboard;
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.leaderBoardScreen);
        });
    }

    public void GotoNotificationClick()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.notificationListingScreen);
        });
    }

    public void GotoFixturesClick()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.MyFixture;
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.fixtureListingScreen);
        });
    }

    // =========================
    // VIEW ALL CLICK
    // =========================
    public void OnCarViewAllClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(() => { OnCarViewAllClick(); }))
            return;

        TriggerSlideAnimation(-950f, () => {
            GameSessionManager.Instance.previousScreen = NavigationDirector.Instance.GetCurrentScreen();
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            GameSessionManager.Instance.toCarOrDriverGarage = "MENUPOPUPCAR";
            if (GameSessionManager.Instance.isCarUpdateNeeded)
            {
                Debug.Log("▶️ Car Not Downloaded");
                Debug.Log("▶️ FLOW : Opening Car Downloading Screen");
                carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
                carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
            }
            else
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
                }
                carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
                carDriverDownloadingUIScript.goToGarageButton.interactable = false;
                if (GetDefaultCarListAPI.Instance != null)
                {
                    GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
                }
            }
        });
    }

    public void OnClickLogout()
    {
        TriggerSlideAnimation(-950f, () => {
            if (NavigationDirector.Instance != null)
            {
                NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.logoutPopup);
            }
        });
    }

    public void ConfirmLogout()
    {
        if (!UiManager.Instance.GuardInternetConnection(() => { ConfirmLogout(); }))
            return;

        if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.logoutPopup);

        if (LogoutAPI.Instance != null)
        {
            LogoutAPI.Instance.APIforLogout();
        }
    }

    public void CancelLogout()
    {
        if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.logoutPopup);
    }

    public void OnDriverViewAllClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(() => { OnDriverViewAllClick(); }))
            return;

        TriggerSlideAnimation(-950f, () => {
            GameSessionManager.Instance.previousScreen = NavigationDirector.Instance.GetCurrentScreen();
            if (NavigationDirector.Instance != null) NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            GameSessionManager.Instance.toCarOrDriverGarage = "MENUPOPUPDRIVER";
            if (GameSessionManager.Instance.isDriverUpdateNeeded)
            {
                Debug.Log("▶️ Driver Not Downloaded");
                Debug.Log("▶️ FLOW : Opening Driver Downloading Screen");
                carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
                carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
            }
            else
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
                }
                carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
                carDriverDownloadingUIScript.driverSelectionButton.interactable = false;
                if (GetDriverListAPI.Instance != null)
                {
                    GetDriverListAPI.Instance.APIforGetDriverList();
                }
            }
        });
    }

    public void OnClickRateUsBtn()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.player");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL("https://apps.apple.com/app/idYOUR_APP_ID?action=write-review");
        }
        else
        {
            Application.OpenURL("https://game.example/index.php/home-default-3/");
        }
    }

    public void OnClickAboutUsBtn()
    {
        Application.OpenURL("https://www.studio.example/about-us/");
    }

    public void OpenLink(string url)
    {
        Application.OpenURL(url);
    }
}
