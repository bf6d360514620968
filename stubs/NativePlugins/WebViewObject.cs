// Stands in for the unity-webview plugin's WebViewObject (an in-app browser view): there is no browser, so
// LoadURL prints the URL it would show and reports the page as started and then loaded on the next frames.
using System;
using UnityEngine;
using UnityEngine.StandIn;

public class WebViewObject : MonoBehaviour
{
    private Action<string> onStarted;
    private Action<string> onLoaded;
    private bool visible;
    private string url;

    /// The callbacks a page load reports to: started(url) when it begins, ld(url) when it has loaded.
    public void Init(Action<string> started = null, Action<string> ld = null)
    {
        onStarted = started;
        onLoaded = ld;
    }

    public void LoadURL(string url)
    {
        this.url = url;
        Debug.Log($"[WebView] would show {url}{(visible ? "" : " (hidden)")}");
        Host.Post(() =>
        {
            if (this == null || this.url != url) return;
            onStarted?.Invoke(url);
            Host.Post(() =>
            {
                if (this != null && this.url == url) onLoaded?.Invoke(url);
            });
        });
    }

    public void SetVisibility(bool visibility)
    {
        if (visibility && !visible && url != null)
            Debug.Log($"[WebView] shows {url}");
        visible = visibility;
    }

    public bool GetVisibility()
    {
        return visible;
    }
}
