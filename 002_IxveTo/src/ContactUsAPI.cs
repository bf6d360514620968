/*
 * Sends the contact form to the server as a JSON POST and reacts on the contact screen.
 * ApiForContactUs caches the payload, then either shows the no-internet screen with a retry hook
 * or posts to the "v21/" endpoint. ResponseForContactUs hides the loading bar and goes back from
 * the screen only when the body's response_code equals SUCCESS. Transport failures open the
 * connection-timeout screen. Both retry callbacks resend the cached payload through
 * ApiForContactUs, which checks connectivity again. One instance is kept as the static Instance.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

// [1] Data Classes


[Serializable]
public class ContactUsPayload
{
    /// <summary>
    /// JsonConvert writes these snake_case field names unchanged as keys in the logged JSON copy.
    /// </summary>
    public string title;
    public string user_id;
    public string player_name;
    public string email;
    public string phone_number;
    public string message;
    public string release_version;
}

[Serializable]
public class ContactUsResponse
{
    public string response_code;
    public string message;
}

// [2] API Class

public class ContactUsAPI : BaseApiManager
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy; UI code reaches the API through it.
    /// </summary>
    public static ContactUsAPI Instance { get; private set; }

    [SerializeField]
    private string contactUsURL = "general/contact-us";

    private const string TAG = "[ContactUsAPI]";

    // Cached payload for retry support
    private ContactUsPayload cachedPayload;

    /// <summary>
    /// The first instance to wake is kept; any later one destroys its whole GameObject, not just
    /// this component.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public void ApiForContactUs(ContactUsPayload payload)
    {
        // Cached before the connectivity check, so the no-internet and timeout retry paths can
        // both resend the same form.
        cachedPayload = payload; // Cache for retry

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Replaces any action already registered on UiManager; NoInternetConnectCallBack
            // resends only once the connection is back.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            // GetApiUrl joins the "v21/" version prefix with the inspector-editable path.
            string url = GetApiUrl("v21/", contactUsURL);
            Debug.Log("[ContactUsAPI] URL : " + url);

            HTTPRequest newRequest = HTTPRequest.CreatePost(url, ResponseForContactUs);

            newRequest.SetHeader("Content-Type", "application/json");
            // The request body is streamed from the payload object.
            newRequest.UploadSettings.UploadStream =
                new JSonDataStream<ContactUsPayload>(payload);

            // This serialized copy is only written to the log; it is not the body that is sent.
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log("[ContactUsAPI] Payload :\n" + json);

            newRequest.Send();
            Debug.Log("[ContactUsAPI] API Sent");
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception : {e}");
        }
    }

    private void ResponseForContactUs(HTTPRequest request, HTTPResponse response)
    {
        // A null response is rejected here only for the Finished state; the failure states below
        // never read response.
        if (response == null && request.State == HTTPRequestStates.Finished)
        {
            Debug.LogError("[ContactUsAPI] Response NULL");
            return;
        }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[ContactUsAPI] Response : " + response.DataAsText);

                if (!response.IsSuccess)
                {
                    ContactUsScreenController.Instance?.ScreenLoadingBar(false);
                    Debug.LogError("[ContactUsAPI] API Failed");
                    Debug.LogError(response.DataAsText);
                    return;
                }

                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();
                string message = json["message"]?.ToString();

                // Only a SUCCESS code leaves the screen through OnBackClicked; any other code
                // hides the loading bar and keeps the form open.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    ContactUsScreenController.Instance?.ScreenLoadingBar(false);
                    
                    Debug.Log("[ContactUsAPI] SUCCESS");
                    Debug.Log("[ContactUsAPI] Message : " + message);
                    ContactUsScreenController.Instance?.OnBackClicked();
                }
                else
                {
                    ContactUsScreenController.Instance?.ScreenLoadingBar(false);
                    Debug.LogError("[ContactUsAPI] Failed : " + message);
                }
                break;

            // All four failure states share one path that shows the connection-timeout screen with
            // a retry hook.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.TimedOut:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.Aborted:
                Debug.LogError("[ContactUsAPI] Request Failed");
                ContactUsScreenController.Instance?.ScreenLoadingBar(false);
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Resends the last form submitted; ApiForContactUs checks connectivity again before posting.
    /// </summary>
    private void ConnectionTimeoutRetryCallBack()
    {
        if (cachedPayload != null)
            ApiForContactUs(cachedPayload);
        
    }

    /// <summary>
    /// If the connection is still down, nothing changes and the no-internet screen stays up.
    /// </summary>
    private void NoInternetConnectCallBack()
    {
         if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (cachedPayload != null)
                ApiForContactUs(cachedPayload);
        }
            
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The static is cleared only when this object is the registered instance, so destroying a
        // duplicate leaves the real one in place.
        if (Instance == this)
            Instance = null;
    }
}
