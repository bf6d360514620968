/*
 * Sends the user's edited profile to the server as a JSON POST and routes the outcome back to the
 * edit-profile screen and the shared UiManager popups. APIForEditProfile stores the payload,
 * checks connectivity, shows the loader and sends the request. ResponseForEditProfile reads
 * response_code from the body: on success it restores the form and navigates to the profile
 * screen, otherwise it shows an error text chosen by that code. A null response or a failed
 * transfer goes through HandleNoResponse, which shows the timeout popup. Both retry callbacks
 * resend the cached payload, so they do nothing until APIForEditProfile has run once.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

public class EditProfileAPI : BaseApiManager
{
    /// <summary>
    /// Relative path, passed to GetApiUrl together with the "v1/" prefix when the request is built.
    /// </summary>
    string editProfileURL = "general/v2/profile";
    private const string TAG = "[EditProfileAPI]";

    public static EditProfileAPI Instance { get; private set; }
    
    /// <summary>
    /// Holds the most recent payload handed to APIForEditProfile; both retry callbacks resend
    /// exactly this object and skip the resend while it is null.
    /// </summary>
    private EditProfilePayload cachedPayload;

    /// <summary>
    /// Singleton setup: the first instance to wake keeps Instance, and any later one destroys its
    /// whole GameObject.
    /// </summary>
    void Awake()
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
    public void APIForEditProfile(EditProfilePayload payload)
    {
        cachedPayload = payload; // store payload for retries

        // When offline, the loader is hidden and the button re-enabled before the popup appears,
        // so the form stays usable; the popup's action is set to NoInternetConnectCallBack, which
        // resends once the connection returns.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            EditProfileScreenController.Instance.ScreenLoadingBar(false);
            EditProfileScreenController.Instance.editProfileBtn.interactable = true;
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }
        try
        {
            EditProfileScreenController.Instance.ScreenLoadingBar(true);
            string _url = GetApiUrl("v1/", editProfileURL);
            // _data is only logged; the body actually sent comes from the JSonDataStream assigned
            // to the upload stream below.
            string _data = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log("Payload : " + _data);
            Debug.Log("Edit Profile URL : " + _url);
            HTTPRequest request = HTTPRequest.CreatePost(_url, ResponseForEditProfile);
            // Caching is turned off and the no-cache headers are set, so every save is sent to the
            // server instead of being answered from a stored response.
            request.DownloadSettings.DisableCache = true;
            request.SetHeader("Content-Type", "application/json");
            request.SetHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            request.SetHeader("Pragma", "no-cache");
            request.SetHeader("Expires", "0");
            request.UploadSettings.UploadStream = new JSonDataStream<EditProfilePayload>(payload);
            Debug.Log("Payload : " + _data);
            request.Send();
            Debug.Log("Edit Profile API Sent");
        }
        catch (System.Exception e)
        {
            // Covers exceptions raised while building or sending the request; the form is
            // restored, but no popup is shown and no retry action is registered.
            Debug.LogError($"{TAG} Exception : {e}");
            EditProfileScreenController.Instance.ScreenLoadingBar(false);
            EditProfileScreenController.Instance.editProfileBtn.interactable = true;
        }
    }
    #region Response
    void ResponseForEditProfile(HTTPRequest request, HTTPResponse response)
    {
        // A null response takes the same cleanup and retry path as the transport failures below.
        if (response == null)
        {
            Debug.LogError("Response NULL");
            HandleNoResponse();
            return;
        }

        // States other than the five listed here leave the loader and button untouched.
        switch (request.State)
        {
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                HandleNoResponse(); // ✅ Keep UI cleanup for all failures
                break;

            case HTTPRequestStates.Finished:
                // A non-success HTTP status is only logged; the body is still parsed, so
                // response_code alone decides success or failure.
                if (!response.IsSuccess)
                {
                    Debug.LogError("API Failed");
                    Debug.LogError(response.DataAsText);
                }
                Debug.Log("Response : " + response.DataAsText);

                // A body that is not a JSON object restores the form and stops here.
                JObject react;
                try
                {
                    react = JObject.Parse(response.DataAsText);
                }
                catch (JsonException e)
                {
                    Debug.LogError($"{TAG} Parse error : {e}");
                    EditProfileScreenController.Instance.ScreenLoadingBar(false);
                    EditProfileScreenController.Instance.editProfileBtn.interactable = true;
                    break;
                }
                // The null-conditional ToString turns a missing response_code key into null
                // instead of throwing.
                string responseCode = react["response_code"]?.ToString();

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("GET PROFILE TIME : " + System.DateTime.Now);
                    Debug.Log("GET PROFILE TIME : " + System.DateTime.Now);
                    Debug.Log("EDIT SUCCESS TIME : " + System.DateTime.Now);

                    Debug.Log("EditProfileScreenController.Instance = " + EditProfileScreenController.Instance);
                    Debug.Log("editProfileBtn = " + EditProfileScreenController.Instance?.editProfileBtn);

                    EditProfileScreenController.Instance.ScreenLoadingBar(false);
                    EditProfileScreenController.Instance.editProfileBtn.interactable = true;

                    Debug.Log("Profile Updated Successfully");
                    Debug.Log("Resonse Text" + response.DataAsText);

                    Debug.Log("EDIT SUCCESS");

                    // Runs after the loader and button are reset, so the form is usable again if
                    // this screen is shown later.
                    RefreshProfileAndGoBack();
                }
                else
                {
                    EditProfileScreenController.Instance.editProfileBtn.interactable = true;
                    Debug.LogError("Profile Update Failed");
                    EditProfileScreenController.Instance.ScreenLoadingBar(false);
                    // If the body has no message key, errorMessage is null, and the default and
                    // ALREADY_EXISTS cases write null to the text.
                    string errorMessage = react["message"]?.ToString();
                    string responseCodeErr = react["response_code"]?.ToString();
                    Debug.LogError("[EditProfileAPI] API Error : " + errorMessage);


                    // The screen is found by scene search here rather than through Instance; if no
                    // screen or no text component is found, the error is only logged.
                    EditProfileScreenController editProfileScreen = GameObject.FindAnyObjectByType<EditProfileScreenController>();
                    if (editProfileScreen != null && editProfileScreen.errorMessageText != null)
                    {
                        editProfileScreen.errorMessageText.gameObject.SetActive(true);
                        Debug.Log("Error Text Set : " + errorMessage);

                        // MATCH_LOCKED and USER_NOT_FOUND show fixed texts, ALREADY_EXISTS also
                        // activates errorMessageObject and shows the server message, and any other
                        // code shows the server message.
                        switch (responseCodeErr)
                        {
                            case "MATCH_LOCKED":
                                editProfileScreen.errorMessageText.text = "Cannot update profile now";
                                break;
                            case "USER_NOT_FOUND":
                                editProfileScreen.errorMessageText.text = "User not found";
                                break;

                            case "ALREADY_EXISTS":
                                editProfileScreen.errorMessageObject.SetActive(true);
                                editProfileScreen.errorMessageText.gameObject.SetActive(true);
                                editProfileScreen.errorMessageText.text = errorMessage;
                                break;
                            default:
                                editProfileScreen.errorMessageText.text = errorMessage;
                                break;
                        }
                    }
                }
                break;
        }
    }
    #endregion
    #region No Response Handling
    /// <summary>
    /// Shared by the null-response path and every transport failure state; the retry action is
    /// replaced on each call, so only one retry is registered at a time.
    /// </summary>
    void HandleNoResponse()
    {
        EditProfileScreenController.Instance.ScreenLoadingBar(false);
        EditProfileScreenController.Instance.editProfileBtn.interactable = true;
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }
    public void ConnectionTimeoutRetryCallBack()
    {
        if (cachedPayload != null) APIForEditProfile(cachedPayload); // ✅ retry payload
    }
    public void NoInternetConnectCallBack()
    {
        // If the device is still offline, nothing changes and the popup stays open for another
        // attempt.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);

            if (cachedPayload != null) APIForEditProfile(cachedPayload); // ✅ retry payload
        }
    }
    #endregion
    /// <summary>
    /// When returning to the profile screen reports false, that screen is pushed instead, so a
    /// successful save always ends on the profile screen.
    /// </summary>
    private void RefreshProfileAndGoBack()
    {
        bool returned = NavigationDirector.Instance.NavigateBackToScreen(
            NavigationDirector.UIScreen.profileScreen);

        if (!returned)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
    }
    /// <summary>
    /// Instance is cleared only when it points to this object, so destroying a duplicate leaves the
    /// live singleton in place.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
            Instance = null;
    }
}
