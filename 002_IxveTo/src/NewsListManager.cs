using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GameData;

/// <summary>
/// The news-event list fed by GetNewsListAPI.APIforGetNewsList: it asks for the first page when
/// it opens and for the next one when the list is scrolled to its end, until it shows as many
/// records as the server reports. Rows open their news page when tapped.
/// </summary>
public class NewsListManager : MonoBehaviour
{
    public static NewsListManager Instance { get; private set; }

    /// <summary>
    /// The overlay shown over the list end while a page loads, and the lock that keeps a second
    /// page request from starting before the first one ends.
    /// </summary>
    [Serializable]
    public class PageLoader
    {
        public GameObject overlay;
        public bool isLocked;

        public void Show()
        {
            isLocked = true;
            if (overlay != null) overlay.SetActive(true);
        }

        public void ResetOverlay()
        {
            if (overlay != null) overlay.SetActive(false);
        }

        public void ResetLock()
        {
            isLocked = false;
        }
    }

    [Header("Scroll List")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform contentParent;
    [Tooltip("A row: a Button on the root and texts for title, message and type, in that order.")]
    [SerializeField] private GameObject newsItemPrefab;

    [Header("States")]
    public PageLoader missionLoader = new PageLoader();
    [SerializeField] private GameObject updateScrollIndicator;
    [SerializeField] private GameObject noResponseScreen;

    private const int PAGE_LENGTH = 5;

    /// <summary>Index of the first record of the next page to ask for.</summary>
    public int CurrentMissionIndex { get; private set; }

    private int totalRecords;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        CurrentMissionIndex = 0;
        totalRecords = 0;
        ClearRows();
        if (noResponseScreen != null) noResponseScreen.SetActive(false);

        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScroll);
            scrollRect.onValueChanged.AddListener(OnScroll);
        }

        RequestPage();
    }

    private void OnDisable()
    {
        if (scrollRect != null)
            scrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void SetTotalData(int total)
    {
        totalRecords = total;
    }

    /// <summary>Moves the next page's start to index.</summary>
    public void UpdateScrollPosition(int index)
    {
        CurrentMissionIndex = index;
    }

    public void CreateNewsListItem(NewsListData news)
    {
        if (newsItemPrefab == null || contentParent == null || news == null) return;

        GameObject row = Instantiate(newsItemPrefab, contentParent);
        row.transform.localScale = Vector3.one;

        TextMeshProUGUI[] texts = row.GetComponentsInChildren<TextMeshProUGUI>(true);
        if (texts.Length > 0) texts[0].text = news.title;
        if (texts.Length > 1) texts[1].text = news.message;
        if (texts.Length > 2) texts[2].text = news.type;

        Button button = row.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                if (!string.IsNullOrEmpty(news.news_html_url))
                    Application.OpenURL(news.news_html_url);
            });
        }

        if (updateScrollIndicator != null) updateScrollIndicator.transform.SetAsLastSibling();
    }

    /// <summary>Ends the "loading more" state at the list end.</summary>
    public void StopMissionUpdateScroll()
    {
        if (updateScrollIndicator != null) updateScrollIndicator.SetActive(false);
    }

    public void ShowNoResponseScreen()
    {
        if (noResponseScreen != null) noResponseScreen.SetActive(true);
    }

    private void OnScroll(Vector2 position)
    {
        // 0 is the bottom of a vertical list.
        if (position.y <= 0.01f && CurrentMissionIndex < totalRecords) RequestPage();
    }

    private void RequestPage()
    {
        if (GetNewsListAPI.Instance == null || missionLoader.isLocked) return;

        missionLoader.Show();
        if (updateScrollIndicator != null) updateScrollIndicator.SetActive(true);
        if (noResponseScreen != null) noResponseScreen.SetActive(false);
        GetNewsListAPI.Instance.APIforGetNewsList(CurrentMissionIndex, PAGE_LENGTH);
    }

    private void ClearRows()
    {
        if (contentParent == null) return;
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            GameObject child = contentParent.GetChild(i).gameObject;
            if (child == updateScrollIndicator || child == noResponseScreen || child == missionLoader.overlay) continue;
            Destroy(child);
        }
    }
}
