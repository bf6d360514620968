/*
 * Posts an edited player profile as JSON to "v1/player/update-profile". When the reply carries a
 * SUCCESS response_code, the returned data is copied into local state. A changed avatar is passed
 * to AvatarImageManager, and the settings screen refreshes its images. Name, gender and phone
 * values are written to the local player DB. The API has no callbacks; failures are only logged,
 * and callers see results only through these side effects.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using IxveTo;
using UnityEngine.Rendering;

// [1] Data Classes

[Serializable]
public class EditProfilePayload
{
    /// <summary>
    /// Field names are used unchanged as JSON keys, so renaming one changes what the server
    /// receives.
    /// </summary>
    public string               user_id;
    public string               player_name;
    public string               nick_name;
    public string               driving_style;
    public string               avatar_url;
    public string               email;
    public string               phone;
    public string               short_bio;
    public string               country;
    public string               state;
    /// <summary>
    /// Initialised to an empty list, so serialization gives an empty array rather than null when no
    /// links are added.
    /// </summary>
    public List<SocialLinksData> social_links = new List<SocialLinksData>();
}

/// <summary>
/// One set of social handles; entries are held in EditProfilePayload.social_links.
/// </summary>
[Serializable]
public class SocialLinksData
{
    public string instagram;
    public string youtube;
    public string discord;
    public string twitch;
}

// POST v1/player/update-profile  (application/json)
public class EditPlayerProfileAPI : BaseApiManager
{
    private const string TAG = "[EditPlayerAPI]";

    // ---- Singleton ----
    public static EditPlayerProfileAPI Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }
    }

    protected override void Start() { base.Start(); }


    // Send Edit Profile API
    public void APIForEditPlayerProfile(EditProfilePayload profilePayload)
    {
        // When offline the request is dropped with only a warning; no screen or retry is offered,
        // unlike the contact and match-status APIs.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No internet — edit profile skipped");
            return;
        }

        try
        {
            string url = GetApiUrl("v1/", "player/update-profile");
            Debug.Log($"{TAG} Edit Profile URL: {url}");

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForEditPlayerProfile);

            // Serialized here only for the log; the body is streamed from the payload object
            // below.
            string jsonPayload = JsonConvert.SerializeObject(profilePayload, Formatting.Indented);
            Debug.Log($"{TAG} Payload:\n{jsonPayload}");

            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream =
                new JSonDataStream<EditProfilePayload>(profilePayload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
        }
    }


    // Response Handler
    private void ResponseForEditPlayerProfile(HTTPRequest request, HTTPResponse response)
    {
        // A null response is only logged; nothing on screen changes.
        if (response == null) { Debug.LogError($"{TAG} Response is NULL"); return; }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log($"{TAG} Response: {response.DataAsText}");

                // An HTTP failure ends here, before the body is parsed.
                if (!response.IsSuccess)
                {
                    Debug.LogError($"{TAG} HTTP failed — {response.StatusCode}: {response.Message}");
                    return;
                }

                // This Parse is not wrapped in try, unlike the match-status handler.
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode    = json["response_code"]?.ToString();
                string message         = json["message"]?.ToString();

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} Profile updated successfully: {message}");

                    // Parse updated profile data and sync to local DB
                    JToken dataToken = json["data"];
                    // Reads the profile the server echoes back under "data"; any missing key gives
                    // null.
                    string playerName   = dataToken?["username"]?.ToString();
                    string playerGender = dataToken?["user_gender"]?.ToString();
                    // The "player_phone" value is what ends up in PlayerPHandle.
                    string playerHandle = dataToken?["player_phone"]?.ToString();

                    string navImg   = dataToken?["avatar_image"]?.ToString();
                    string fullImg  = dataToken?["full_size_image"]?.ToString();

                    // A custom image needs at least one URL and different URLs. For example,
                    // "a.png" and "b.png" give true; "a.png" twice gives false; two nulls give
                    // false.
                    bool isCustomImage = (!string.IsNullOrEmpty(navImg) || !string.IsNullOrEmpty(fullImg)) &&
                                         navImg != fullImg;

                    // The new image is stored under the profile panel path that AvatarImageManager
                    // reports.
                    if (isCustomImage)
                        AvatarImageManager.Instance.SetProfileImage(AvatarImageManager.Instance.GetProfilePanelPath(), navImg);
                    else
                        Debug.Log($"{TAG} No new image — skipping profile panel update.");

                    // Update local DB with latest profile
                    if (playerName != null || playerGender != null || playerHandle != null)
                    {
                        PlayerDetailModel updated = new PlayerDetailModel
                        {
                            Username      = playerName,
                            UserGender    = playerGender,
                            PlayerPHandle = playerHandle
                        };
                        // The record passes only these three fields to AddPlayerDetailData.
                        PlayerDetailDexieDB.Instance.AddPlayerDetailData(updated);
                        Debug.Log($"{TAG} Local player DB synced — Name: {playerName} Gender: {playerGender} Phone: {playerHandle}");
                    }

                    // The settings screen is refreshed only when an image changed, after the DB
                    // write.
                    if (isCustomImage) 
                        PlayerSettingScreenControllerV2.Instance.RefreshProfilesImageOnStart(); // to reload the profile image on success.
                }
                else
                {
                    Debug.LogError($"{TAG} API failed: {message}");
                }
                break;

            // request.Exception is read with ?., so a missing exception logs an empty message.
            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} ERROR: {request.Exception?.Message}");
                break;

            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} TIMEOUT");
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} ABORTED");
                break;
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this) Instance = null;
    }
}
