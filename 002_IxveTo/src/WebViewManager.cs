using System;
using UnityEngine;

/// <summary>
/// Shows web pages in an in-app web view (WebViewObject). A page is loaded hidden; the screen
/// that asked for it shows the view (_webViewObject.SetVisibility) once it is ready, and hears
/// of each load through OnPageStarted and OnPageFinished.
/// </summary>
public class WebViewManager : MonoBehaviour
{
    /// <summary>Raised with the URL when a page starts loading.</summary>
    public event Action<string> OnPageStarted;

    /// <summary>Raised with the URL when a page has loaded.</summary>
    public event Action<string> OnPageFinished;

    [HideInInspector] public WebViewObject _webViewObject;

    /// <summary>
    /// Loads url in the web view, creating the view on first use. The view stays hidden until the
    /// caller shows it.
    /// </summary>
    public void OpenURL(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            Debug.LogWarning("[WebViewManager] No URL to open.");
            return;
        }

        if (_webViewObject == null)
        {
            _webViewObject = new GameObject("WebViewObject").AddComponent<WebViewObject>();
            _webViewObject.transform.SetParent(transform, false);
            _webViewObject.Init(
                started: msg => OnPageStarted?.Invoke(msg),
                ld: msg => OnPageFinished?.Invoke(msg));
        }

        _webViewObject.SetVisibility(false);
        _webViewObject.LoadURL(url);
    }

    /// <summary>Hides and removes the web view; the next OpenURL makes a new one.</summary>
    public void Close()
    {
        if (_webViewObject == null) return;

        _webViewObject.SetVisibility(false);
        Destroy(_webViewObject.gameObject);
        _webViewObject = null;
    }

    private void OnDestroy()
    {
        Close();
    }
}
