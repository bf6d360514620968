/*
 * Shows a popup whose web view content loads twice before it is revealed. A loader covers the view
 * on enable. Each page-finished event either starts a second load of currentUrl or ends the cycle,
 * and both branches hide the loader three seconds later and make the web view visible.
 * secondLoadStarted carries the step between events and is cleared on close, so the next opening
 * starts again at the first load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;

public class TournamentRulesPopupUI : MonoBehaviour
{
    public WebViewManager webViewManager;

    [Header("Popup")]
    public GameObject popupObject;
    
    public GameObject loaderObj;

    private string htmlFileName = "tournament_rules.html";
    private bool secondLoadStarted = false;

    public string currentUrl = "";

    void Awake()
    {
        Debug.Log("NewsPopupUI Awake");

        // Subscribed once in Awake; without an assigned manager no event arrives and the loader
        // shown in OnEnable stays up.
        if (webViewManager != null)
        {
            webViewManager.OnPageStarted += HandleWebViewStarted;
            webViewManager.OnPageFinished += HandleWebViewFinished;
        }
      
    }

    private void OnEnable()
    {
        loaderObj.SetActive(true);
    }

    void HandleWebViewStarted(string url)
    {
        Debug.Log("WebView started loading: " + url);
    }

    private void HandleWebViewFinished(string url)
    {
        Debug.Log("WebView finished loading: " + url);

        if (!secondLoadStarted)
        {
            Debug.Log("First load completed. Starting second hidden load.");

            secondLoadStarted = true;

            // second hidden reload
            webViewManager.OpenURL(currentUrl);
          
            StartCoroutine(CloseLoading());
        }
        else
        {
            Debug.Log("Second load completed.");
            StartCoroutine(CloseLoading());
            secondLoadStarted = false;
        }
    }

    IEnumerator CloseLoading()
    {
        // This runs after both the first and the second finish, so the view is revealed three
        // seconds after the first load even while the reload is still running.
        yield return new WaitForSeconds(3f);
        loaderObj.SetActive(false);
        webViewManager._webViewObject.SetVisibility(true);
    }
    // ---------------- OPEN / CLOSE ---------------- //

    public void OpenPopup(string category, string title, string description, string imageUrl)
    {
        Debug.Log("Popup Opening");

        Debug.Log("popupObject : " + popupObject);

        popupObject.SetActive(true);
        Debug.Log("Popup Active : " + popupObject.activeSelf);
    }

    public void ClosePopup()
    {
        secondLoadStarted = false;
        webViewManager.Close();

        popupObject.SetActive(false);
    }
}
