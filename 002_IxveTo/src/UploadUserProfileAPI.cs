/*
 * Uploads image bytes as a multipart form POST and hands the returned URL to whichever avatar
 * screen is active. The bytes and file name are cached first, so retries from UiManager's
 * no-internet and timeout screens can send them again. At each UI step the code checks
 * EditProfileScreenController first and falls back to CreateProfileController only when the edit
 * screen is missing or inactive. The target screen is therefore chosen again at every step, not
 * remembered from when the upload began. Failures, unparsable bodies and error codes all end in
 * HandleNoResponse, which restores the avatar buttons and offers a retry.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;




public class UploadUserProfileAPI : BaseApiManager
{
    private const string TAG = "[UploadUserProfileAPI]";

    /// <summary>
    /// Relative path joined to ApiManager.baseUrlv1 when the request is built.
    /// </summary>
    private string uploadAssetsUrl = "general/upload_assets";

    // Cached values for retry
    private string cachedFileName;
    /// <summary>
    /// Holds a reference to the caller's array, not a copy; each request wraps it in a new
    /// MemoryStream.
    /// </summary>
    private byte[] cachedImageData;
    
    public static UploadUserProfileAPI Instance { get; private set; }

    /// <summary>
    /// The first instance keeps the static slot; later copies destroy their GameObject, and
    /// OnDestroy below leaves the slot untouched for them.
    /// </summary>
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

    /// <summary>
    /// Uploads user profile image
    /// API: general/upload_assets (multipart/form-data)
    /// File attribute: file_data
    /// Type attribute: "profile"
    /// </summary>
    public void APIUploadUserProfile(byte[] imageData, string fileName)
    {
        // Cached before the connectivity check so that EnableNoResponsePopup can resend the same
        // data later.
        cachedImageData = imageData;
        cachedFileName = fileName;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Unlike the timeout retry, this lambda captures the parameters themselves, so it
            // resends this call's data even if a later call has replaced the cache.
            UiManager.Instance.noInternetConnectAction = () => 
            {
                 APIUploadUserProfile(imageData, fileName);
            };
        }
        else
        {
            Internal_PerformRequest();
        }
    }

    /// <summary>
    /// The edit screen takes priority: when both screens are active, only the edit screen shows the
    /// loading bar. When neither is active, the upload still goes out with no loading shown.
    /// </summary>
    private void Internal_PerformRequest()
    {
        try
        {
            // Show loading on the currently active avatar screen
            if (EditProfileScreenController.Instance != null && EditProfileScreenController.Instance.gameObject.activeInHierarchy)
            {
                EditProfileScreenController.Instance.AvatarScreenLoadingBar(true);
                EditProfileScreenController.Instance.SetAvatarActionButtonsInteractable(false);
            }
            else if (CreateProfileController.Instance != null && CreateProfileController.Instance.gameObject.activeInHierarchy)
            {
                CreateProfileController.Instance.AvatarScreenLoadingBar(true);
                CreateProfileController.Instance.SetAvatarActionButtonsInteractable(false);
            }

            string url = BaseApiManager.GetApiUrl(ApiManager.baseUrlv1, uploadAssetsUrl);
            Debug.Log($"[UploadUserProfileAPI] 📤 Uploading image to: {url}");

            var request = HTTPRequest.CreatePost(url, ResponseForAPIUploadUserProfile);

            // Only connecting is limited to 5 s, so larger images on slow links can still finish
            // uploading instead of going through HandleNoResponse.
            request.TimeoutSettings.ConnectTimeout = TimeSpan.FromSeconds(5); // Shorter timeout for better UX

            // Create multipart form data
            var formData = new MultipartFormDataStream();
            
            // File Part: key="file_data"
            formData.AddStreamField("file_data", new MemoryStream(cachedImageData), cachedFileName, "image/png");

            // A plain text field sent in the same form, after the file part.
            formData.AddField("type", "profile"); 

            // The form stream becomes the request body; the library writes the multipart
            // boundaries and part headers.
            request.UploadSettings.UploadStream = formData;
            request.Send();
        }
        catch (Exception e)
        {
            // Logs the full exception, including the stack trace; only the UI is restored here and
            // no retry popup appears.
            Debug.LogError($"{TAG} Exception: {e}");
            
            // Restore UI on error
            if (EditProfileScreenController.Instance != null && EditProfileScreenController.Instance.gameObject.activeInHierarchy)
            {
                EditProfileScreenController.Instance.AvatarScreenLoadingBar(false);
                EditProfileScreenController.Instance.SetAvatarActionButtonsInteractable(true);
            }
            else if (CreateProfileController.Instance != null && CreateProfileController.Instance.gameObject.activeInHierarchy)
            {
                CreateProfileController.Instance.AvatarScreenLoadingBar(false);
                CreateProfileController.Instance.SetAvatarActionButtonsInteractable(true);
            }
        }
    }

    private void ResponseForAPIUploadUserProfile(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A null response (timeout or connection failure) goes to the retry popup before
        // DataAsText is read.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"[UploadUserProfileAPI] 📥 Raw Response: {response.DataAsText}");

        // Any state other than Finished is treated as no response.
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject jsonResponse = JObject.Parse(response.DataAsText);
                string responseCode = jsonResponse["response_code"]?.ToString();

                // Success needs both a 2xx status and the success code in the body.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[UploadUserProfileAPI] ✅ Image Uploaded Successfully!");
                    
                    var data = jsonResponse["data"];
                    // If data or url is missing, the upload still counts as a success: no URL is
                    // passed on, but the loading bar and buttons are reset below.
                    if (data != null && data["url"] != null)
                    {
                        string uploadedUrl = data["url"].ToString();
                        Debug.Log($"[UploadUserProfileAPI] New Avatar URL: {uploadedUrl}");
                        
                        // We must know WHICH screen sent the request to update the correct one!
                        // We can check if EditProfileScreenController is active.
                        if (EditProfileScreenController.Instance != null && EditProfileScreenController.Instance.gameObject.activeInHierarchy)
                        {
                            EditProfileScreenController.Instance.SetUploadedImageUrl(uploadedUrl);
                        }
                        else if (CreateProfileController.Instance != null && CreateProfileController.Instance.gameObject.activeInHierarchy)
                        {
                            CreateProfileController.Instance.SetUploadedImageUrl(uploadedUrl);
                        }
                    }

                    // Ensure we stop loading and re-enable buttons for either screen
                    if (EditProfileScreenController.Instance != null && EditProfileScreenController.Instance.gameObject.activeInHierarchy)
                    {
                         EditProfileScreenController.Instance.AvatarScreenLoadingBar(false);
                         EditProfileScreenController.Instance.SetAvatarActionButtonsInteractable(true);
                    }
                    else if (CreateProfileController.Instance != null && CreateProfileController.Instance.gameObject.activeInHierarchy)
                    {
                         CreateProfileController.Instance.AvatarScreenLoadingBar(false);
                         CreateProfileController.Instance.SetAvatarActionButtonsInteractable(true);
                    }
                }
                else
                {
                     Debug.LogWarning($"[UploadUserProfileAPI] Upload Failed: {responseCode}");
                     // A non-success code is handled like a lost connection, so the popup offers
                     // to resend the same cached bytes.
                     HandleNoResponse(); 
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[UploadUserProfileAPI] JSON Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Restores only the screen that passes the same active check as the request path, then hides
    /// the global loading screen and opens the retry popup.
    /// </summary>
    private void HandleNoResponse()
    {
        // Ensure we stop loading and re-enable buttons for either screen
        if (EditProfileScreenController.Instance != null && EditProfileScreenController.Instance.gameObject.activeInHierarchy)
        {
             EditProfileScreenController.Instance.AvatarScreenLoadingBar(false);
             EditProfileScreenController.Instance.SetAvatarActionButtonsInteractable(true);
        }
        else if (CreateProfileController.Instance != null && CreateProfileController.Instance.gameObject.activeInHierarchy)
        {
             CreateProfileController.Instance.AvatarScreenLoadingBar(false);
             CreateProfileController.Instance.SetAvatarActionButtonsInteractable(true);
        }

        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // The lambda reads the cached fields when the user taps retry, which resets the cache to
        // the same values before sending.
        UiManager.Instance.connectionTimeoutRetryAction = () => 
        {
             APIUploadUserProfile(cachedImageData, cachedFileName);
        };
    }

    /// <summary>
    /// Cancels any Invoke calls still pending on this component when it is disabled.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The static is cleared only when this object owns it, so a duplicate destroyed in Awake
        // does not null the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
