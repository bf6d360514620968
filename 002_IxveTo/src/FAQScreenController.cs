/*
 * Opens the FAQ URL in the system browser when the screen is enabled, first waiting for a
 * connection if there is none. TryLoadFaq asks UiManager to guard the connection; if that fails, a
 * coroutine polls every 0.5 seconds, closes the no-internet popup and calls TryLoadFaq again. A
 * successful open stops the polling and hides the loader. The web view's page events switch the
 * same loader, and their handlers are attached in OnEnable and detached in OnDisable, which also
 * stops the polling.
 */
using UnityEngine;

public class FAQScreenController : MonoBehaviour
{
    [Header("WebView")]
    public WebViewManager webViewManager;
    public GameObject loaderObj;

    [Header("FAQ URL")]
    [SerializeField] private string faqUrl;

    /// <summary>
    /// Non-null only while polling is active; TryLoadFaq checks it so that at most one polling
    /// coroutine runs.
    /// </summary>
    private Coroutine internetRetryCoroutine;

    void OnEnable()
    {
        webViewManager.OnPageStarted += OnPageStarted;
        webViewManager.OnPageFinished += OnPageFinished;

        loaderObj.SetActive(true);
        TryLoadFaq();
    }

    void TryLoadFaq()
    {
        if (!UiManager.Instance.GuardInternetConnection(TryLoadFaq))
        {
            if (internetRetryCoroutine == null)
                internetRetryCoroutine = StartCoroutine(RetryWhenInternetAvailable());
            return;
        }

        if (internetRetryCoroutine != null)
        {
            StopCoroutine(internetRetryCoroutine);
            internetRetryCoroutine = null;
        }

        Application.OpenURL(faqUrl);
        loaderObj.SetActive(false);
    }

    System.Collections.IEnumerator RetryWhenInternetAvailable()
    {
        while (!UiManager.Instance.IsInternetAvailable())
            yield return new WaitForSeconds(0.5f);
        internetRetryCoroutine = null;
        // The popup is closed so its own retry does not open the URL a second time.
        UiManager.Instance.SetNoInternetScreen(false);
        TryLoadFaq();
    }

    void OnPageStarted(string url)
    {
        loaderObj.SetActive(true);
    }

    void OnPageFinished(string url)
    {
        loaderObj.SetActive(false);
    }

    private void OnDisable()
    {
        if (internetRetryCoroutine != null)
        {
            StopCoroutine(internetRetryCoroutine);
            internetRetryCoroutine = null;
        }

        if (webViewManager != null)
        {
            webViewManager.OnPageStarted -= OnPageStarted;
            webViewManager.OnPageFinished -= OnPageFinished;
            webViewManager.Close();
        }
    }

    public void OnClickBack()
    {
        if (webViewManager != null)
        {
            loaderObj.SetActive(false);
            webViewManager.Close();
        }
        NavigationDirector.Instance.GoBack();
    }
    
    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }
}
