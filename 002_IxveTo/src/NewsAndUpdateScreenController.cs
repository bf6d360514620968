using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The news and updates screen. Each time it opens it asks GetNewsListAPI for the first page of
/// news and shows the rows; scrolling to the end asks for the next page while the server has
/// one. Tapping a row marks the news read and opens its page.
/// </summary>
public class NewsAndUpdateScreenController : MonoBehaviour
{
    public static NewsAndUpdateScreenController Instance;

    [Header("Header")]
    [SerializeField] private Button backButton;

    [Header("Scroll List")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform contentParent;
    [Tooltip("A row: a Button on the root and texts for title, message and type, in that order.")]
    [SerializeField] private GameObject newsItemPrefab;

    [Header("States")]
    [SerializeField] private GameObject loaderObject;
    [SerializeField] private GameObject emptyStateObject;

    private const int PAGE_LENGTH = 10;
    private const string NEWS_TYPE = "news";

    private int _startIndex = 0;
    private int _shownCount = 0;
    private bool _isLoading = false;
    private bool _isAllDataLoaded = false;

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
        _startIndex = 0;
        _shownCount = 0;
        _isLoading = false;
        _isAllDataLoaded = false;
        ClearRows();

        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(OnClickBack);
        }

        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScroll);
            scrollRect.onValueChanged.AddListener(OnScroll);
        }

        FetchPage();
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

    /// <summary>Shows or hides the screen's loader while a page is on its way.</summary>
    public void newsAndUpdateLoader(bool show)
    {
        if (loaderObject != null) loaderObject.SetActive(show);
        // A hidden loader means the request ended, with or without data.
        if (!show) _isLoading = false;
    }

    /// <summary>
    /// Adds the page GetNewsListAPI stored in GameData to the list and remembers where the next
    /// page starts; a reply without a next index was the last page.
    /// </summary>
    public void LoadNewsData()
    {
        _isLoading = false;
        GameData.NewsListResponse response = GameData.Instance.newsListResponse;

        if (response != null && response.data != null)
        {
            foreach (GameData.NewsListData news in response.data)
            {
                SpawnRow(news);
            }

            if (response.next_index.HasValue)
                _startIndex = response.next_index.Value;
            else
                _isAllDataLoaded = true;
        }

        if (emptyStateObject != null) emptyStateObject.SetActive(_shownCount == 0);
    }

    private void FetchPage()
    {
        if (GetNewsListAPI.Instance == null || _isLoading || _isAllDataLoaded) return;

        _isLoading = true;
        GetNewsListAPI.Instance.APIforGetNewsListing(_startIndex, PAGE_LENGTH, GameSessionManager.Instance.userID, NEWS_TYPE);
    }

    private void OnScroll(Vector2 position)
    {
        // 0 is the bottom of a vertical list.
        if (position.y <= 0.01f) FetchPage();
    }

    private void SpawnRow(GameData.NewsListData news)
    {
        if (newsItemPrefab == null || contentParent == null) return;

        GameObject row = Instantiate(newsItemPrefab, contentParent);
        row.transform.localScale = Vector3.one;
        _shownCount++;

        TextMeshProUGUI[] texts = row.GetComponentsInChildren<TextMeshProUGUI>(true);
        if (texts.Length > 0) texts[0].text = news.title;
        if (texts.Length > 1) texts[1].text = news.message;
        if (texts.Length > 2) texts[2].text = news.type;

        Button button = row.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnClickNews(news));
        }
    }

    private void OnClickNews(GameData.NewsListData news)
    {
        // A null retry callback means the tap is dropped when offline.
        if (!UiManager.Instance.GuardInternetConnection(null)) return;

        if (UpdateNewsReadStatusAPI.Instance != null)
            UpdateNewsReadStatusAPI.Instance.APIforUpdateNewsReadStatus(GameSessionManager.Instance.userID, news.id);
        news.is_read = 1;

        if (!string.IsNullOrEmpty(news.news_html_url))
            Application.OpenURL(news.news_html_url);
    }

    private void ClearRows()
    {
        if (contentParent == null) return;
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            GameObject child = contentParent.GetChild(i).gameObject;
            if (child == emptyStateObject || child == loaderObject) continue;
            Destroy(child);
        }
        if (emptyStateObject != null) emptyStateObject.SetActive(false);
    }

    public void OnClickBack()
    {
        NavigationDirector.Instance.GoBack();
    }
}
