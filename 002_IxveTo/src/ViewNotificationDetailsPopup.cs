/*
 * Shows a notification's title and message in a popup that grows to fit the text, and routes its
 * open button to a tournament screen. Awake registers the static Instance, hides the panel, wires
 * the buttons and records the layout's starting sizes. Show stores the notification and its card,
 * applies text and fonts, resizes, then asks NotificationListingScreenController to update the
 * card. Opening hides the popup and picks a destination from the notification's link_url.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static GameData;

public class ViewNotificationDetailsPopup : MonoBehaviour
{
    public static ViewNotificationDetailsPopup Instance;
    [SerializeField] private GameObject panel;
    [SerializeField] private Button openButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI description;

    [SerializeField] private RectTransform popupBGRect;
    [SerializeField] private RectTransform titleRect;
    [SerializeField] private RectTransform dividerRect;
    [SerializeField] private RectTransform descriptionRect;
    
    /// <summary>
    /// Set by Show and read by the open button's handler, so opening relies on an earlier Show.
    /// </summary>
    public NotificationListData notiData;
    public NotificationItemUI notiCard;

    /// <summary>
    /// Baseline layout values captured in Awake. Every resize starts from them, so repeated Show
    /// calls do not compound growth.
    /// </summary>
    private float basePopupHeight;
    private float baseTitleHeight;
    private float baseDividerY;
    private float baseDescriptionHeight;
    private float baseDescriptionTopGap;

    public TMP_FontAsset notoSansFont;

    private void Awake()
    {
        Debug.Log("NotificationPopup Awake");
        Instance = this;
        panel.SetActive(false);
        openButton.onClick.AddListener(OnOpenClicked);
        closeButton.onClick.AddListener(Hide);

        basePopupHeight = popupBGRect.sizeDelta.y;
        baseTitleHeight = titleRect.sizeDelta.y;
        baseDividerY = dividerRect.anchoredPosition.y;
        baseDescriptionHeight = descriptionRect.sizeDelta.y;

        // Gap from the background's top edge to the description's top edge, with each
        // anchoredPosition.y treated as a centre measured from the background's centre. Example: a
        // background of 400 and a description centred at -50 with height 200 gives 200 - (-50 +
        // 100) = 150.
        baseDescriptionTopGap =
            (popupBGRect.sizeDelta.y / 2f) -
            (descriptionRect.anchoredPosition.y + baseDescriptionHeight / 2f);
    }

    public void Show(NotificationListData data, NotificationItemUI card)
    {
        Debug.Log("SHOW METHOD CALLED");

        notiData = data;
        notiCard = card;

        panel.SetActive(true);

        title.text = notiData.title;
        description.text = notiData.message;

        // Fonts are applied here before ResizePopupToFitContent, because GetPreferredValues
        // measures with the component's current font.
        UpdateDesc(notiData.message);
        UpdateTitle(notiData.title);
        ResizePopupToFitContent();

        NotificationListingScreenController.Instance.UpdateCardItem(notiData, notiCard);
    }

    public void UpdateTitle(string desc)
    {
        if (notoSansFont != null)
        {
            title.font = notoSansFont;
            title.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");

        }
        title.text = desc;
        title.ForceMeshUpdate();
    }

    public void UpdateDesc(string desc)
    {
        if (notoSansFont != null)
        {
            description.font = notoSansFont;
            description.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");

        }
        description.text = desc;
        description.ForceMeshUpdate();
    }

    private void ResizePopupToFitContent()
    {
        /* ---------- Title ---------- */
        float titlePreferred = title.GetPreferredValues(
            notiData.title,
            titleRect.rect.width,
            0
        ).y;

        // Extra height is clamped at zero, so short text never shrinks a part below its starting
        // size. Example: a preferred title height of 80 against a base of 50 adds 30.
        float extraTitleHeight = Mathf.Max(0, titlePreferred - baseTitleHeight);

        /* ---------- Description ---------- */
        float descPreferred = description.GetPreferredValues(
            notiData.message,
            descriptionRect.rect.width,
            0
        ).y;

        float extraDescHeight = Mathf.Max(0, descPreferred - baseDescriptionHeight);

        /* ---------- BG ---------- */
        float newBgHeight =
            basePopupHeight +
            extraTitleHeight +
            extraDescHeight;

        // Continuing the example: a base background of 400, with 30 extra for the title and none
        // for the message, becomes 430.
        popupBGRect.sizeDelta = new Vector2(
            popupBGRect.sizeDelta.x,
            newBgHeight
        );

        /* ---------- Title Height ---------- */
        float newTitleHeight = baseTitleHeight + extraTitleHeight;

        // The title grows by its extra height, and the divider below it moves down by the same
        // amount.
        titleRect.sizeDelta = new Vector2(
            titleRect.sizeDelta.x,
            newTitleHeight
        );

        /* ---------- Shift Divider ---------- */
        dividerRect.anchoredPosition = new Vector2(
            dividerRect.anchoredPosition.x,
            baseDividerY - extraTitleHeight
        );

        /* ---------- Description Height ---------- */
        float newDescHeight = baseDescriptionHeight + extraDescHeight;

        /* ---------- Description Position ---------- */
        float newDescY =
            (newBgHeight / 2f) -
            baseDescriptionTopGap -
            extraTitleHeight -
            (newDescHeight / 2f);

        descriptionRect.sizeDelta = new Vector2(
            descriptionRect.sizeDelta.x,
            newDescHeight
        );

        // Keeps the description's top edge at the recorded gap below the background top, pushed
        // down by the title's growth. Example: 430/2 - 150 - 30 - 200/2 = -65.
        descriptionRect.anchoredPosition = new Vector2(
            descriptionRect.anchoredPosition.x,
            newDescY
        );
    }

    private void OnOpenClicked()
    {
        Debug.Log("OnOpenClicked");
        Hide();
        
        HandleNotificationData();
    }

    private void Hide() => panel.SetActive(false);
    
    public void HandleNotificationData()
    {
        // Link values match with or without a leading slash. A null or unlisted link_url falls to
        // default, which opens the detail screen when a tournament id exists and the listing
        // otherwise.
        switch (notiData.link_url)
        {
            case "/tournament_details":
            case "tournament_details":
                if (!string.IsNullOrEmpty(notiData.tournament_id))
                {
                    OpenTournamentDetailScreen(notiData.tournament_id);
                }
                else
                {
                    OpenTournamentScreen();
                }
                break;
        
            case "/tournament_info":
            case "tournament_info":
                if (!string.IsNullOrEmpty(notiData.tournament_id))
                {
                    OpenTournamentDetailScreen(notiData.tournament_id);
                }
                else
                {
                    OpenTournamentScreen();
                }
                break;
        
            // These link types ignore tournament_id and always open the listing.
            case "messages":
                OpenTournamentScreen();
                break;
        
            case "organizer":
                OpenTournamentScreen();
                break;
        
            case "alert":
                OpenTournamentScreen();
                break;
                
            case "tournament":
                OpenTournamentScreen();
                break;
        
            default:
                // fallback safety
                if (!string.IsNullOrEmpty(notiData.tournament_id))
                {
                    OpenTournamentDetailScreen(notiData.tournament_id);
                }
                else
                {
                    OpenTournamentScreen();
                }
                break;
        }
    }
    
    private void OpenTournamentScreen()
    {
        Debug.Log("Open Tournament Screen");
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);

        // FindAnyObjectByType may return null when no active BottomNavigationController exists;
        // the screen push has already happened either way.
        BottomNavigationController nav = FindAnyObjectByType<BottomNavigationController>();
        if (nav != null)
        {
            nav.SetSelectedTab(BottomNavigationController.NavigationTab.Tournament);
        }
    }
    
    private void OpenTournamentDetailScreen(string tournamentId)
    {
        Debug.Log("Open Tournament Screen");

        Debug.Log("Tournament ID : " + tournamentId);

        // The tournament id, a cleared banner and the "Notification" source are written to shared
        // session state before the view-result screen is pushed.
        GameSessionManager.Instance.tournamentID = tournamentId;

        GameSessionManager.Instance.bannerImage = "";

        GameSessionManager.Instance.viewResultNavigationSource = "Notification";
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        // The static current tab is set directly, and when a navigation bar instance is found, its
        // selected tab is updated too.
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        
        BottomNavigationController nav = FindAnyObjectByType<BottomNavigationController>();
        if (nav != null)
        {
            nav.SetSelectedTab(BottomNavigationController.NavigationTab.Tournament);
        }
    }
    
    private void OpenDashboardScreen()
    {
        Debug.Log("Open Dashboard Screen");
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
       
    }
}
