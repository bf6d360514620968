/*
 * Sends the splash POST request, watches connectivity while it is in flight, and reports either
 * the parsed response or null to one stored callback. APIforGetSplash caches its arguments and
 * then either shows the no-internet screen or sends the request and starts a watchdog coroutine
 * that checks connectivity once a second. The currentRequest field is shared between the watchdog
 * and ResponseCallback: whichever acts first clears it, and the other then ignores that request.
 * On a SUCCESS response code, the result is stored in GameData, update and account popups are
 * evaluated, and content versions per category are compared to set the GameSessionManager update
 * flags. Failures lead to the timeout screen. Its retry button, like the no-internet connect
 * button, replays the cached arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;


/// <summary>
/// Derives from BaseApiManager for GetApiUrl and exposes itself through a static Instance set in
/// Awake.
/// </summary>
public class SplashAPI : BaseApiManager
{
    private const string TAG = "[SplashAPI]";

    // Private Variables    
    private string splashURL = "general/splash";
    /// <summary>
    /// Kept so the retry and connect callbacks can replay the last APIforGetSplash call with the
    /// same payload.
    /// </summary>
    private GameData.SplashVersionPayload cachedPayload;
    /// <summary>
    /// Overwritten on every call, so only the most recent caller is told about later results,
    /// including results of retries.
    /// </summary>
    private System.Action<GameData.SplashResponse> onSplashComplete;
    /// <summary>
    /// Remembers whether the last caller allowed the no-internet screen, so retries keep the same
    /// behaviour.
    /// </summary>
    private bool cachedShowNoInternetPopup = true;
    /// <summary>
    /// The only request whose callback is honoured. It is set just before Send and cleared when the
    /// response is handled or when the watchdog aborts the request.
    /// </summary>
    private HTTPRequest currentRequest;
    /// <summary>
    /// Handle of the running watchdog, kept so a new call can stop the previous one before starting
    /// its own.
    /// </summary>
    private Coroutine connectivityWatchdog;

    public static SplashAPI Instance { get; private set; }

    void Awake()
    {
        // The first instance wins. A later duplicate destroys its whole GameObject, not only this
        // component.
        if (Instance == null)
        {
            Instance = this;
            Debug.Log($"{TAG} Instance initialized in Awake.");
        }
        else
        {
            Debug.LogWarning($"{TAG} Duplicate instance found. Destroying...");
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// onComplete receives the parsed response on a logical SUCCESS and null on the failure paths.
    /// It can be invoked more than once across retries because the retry callbacks pass the same
    /// delegate back in.
    /// </summary>
    public void APIforGetSplash(GameData.SplashVersionPayload payload, Action<GameData.SplashResponse> onComplete, bool showNoInternetPopup = true)
    {
        Debug.Log($"{TAG} --- API Call Started ---");

        // These are cached before the internet check so the connect button on the no-internet
        // screen can replay exactly this call.
        cachedPayload = payload;
        onSplashComplete = onComplete;
        cachedShowNoInternetPopup = showNoInternetPopup;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // With the popup suppressed, the caller gets null at once and no connect handler is
            // installed, so nothing retries automatically.
            if (!showNoInternetPopup)
            {
                Debug.LogWarning($"{TAG} No Internet. Skipping silently (popup suppressed for this caller).");
                onSplashComplete?.Invoke(null);
                return;
            }

            Debug.LogError($"{TAG} Internet Connection Not Available. Showing No Internet Screen.");
            UiManager.Instance.SetLoadingScreen(false);
            if (OTPScreenScript.Instance != null) OTPScreenScript.Instance.ResetVerifyLoadingState();
            UiManager.Instance.SetNoInternetScreen(true, false);
            // Binds the screen's connect button to this class, which replays the cached call once
            // the device is online again.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            // Null is reported even though the screen stays up. A later successful retry invokes
            // the same callback again with the real response.
            onSplashComplete?.Invoke(null);
            return;
        }

        try
        {
            string url = GetApiUrl("v21/", splashURL);
            Debug.Log($"{TAG} Request URL: {url}");

            // This serialization is used only for logging. The upload stream below serializes the
            // payload itself when the request is sent.
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"{TAG} Request Payload Data:\n{json}");

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseCallback);
            request.UploadSettings.UploadStream = new JSonDataStream<GameData.SplashVersionPayload>(payload);
            // Must be set before Send, because ResponseCallback discards any request that is not
            // currentRequest.
            currentRequest = request;

            // An older watchdog would also end on its next tick, since currentRequest no longer
            // matches its request. Stopping it here ends it immediately.
            if (connectivityWatchdog != null) StopCoroutine(connectivityWatchdog);
            connectivityWatchdog = StartCoroutine(WatchConnectivityWhileRequestPending(request, showNoInternetPopup));

            Debug.Log($"{TAG} Sending Request...");
            request.Send();
        }
        catch (Exception ex)
        {
            // Any exception while building the URL, serializing or sending hides the loader and
            // reports null, but shows no retry screen.
            Debug.LogError($"{TAG} Exception during Request Creation: {ex.Message}\n{ex.StackTrace}");
            UiManager.Instance.SetLoadingScreen(false);
            onSplashComplete?.Invoke(null);
        }
    }

    // Aborts the pending request once connectivity is lost while it is still in flight.
    private IEnumerator WatchConnectivityWhileRequestPending(HTTPRequest watchedRequest, bool showNoInternetPopup)
    {
        // Keeps polling only while this request is still the current one and has not reached a
        // terminal state. For example, if the response arrives after 2.5 s, ResponseCallback
        // clears currentRequest and the loop exits at the 3 s check without acting.
        while (currentRequest == watchedRequest &&
               watchedRequest.State != HTTPRequestStates.Finished &&
               watchedRequest.State != HTTPRequestStates.Error &&
               watchedRequest.State != HTTPRequestStates.ConnectionTimedOut &&
               watchedRequest.State != HTTPRequestStates.TimedOut &&
               watchedRequest.State != HTTPRequestStates.Aborted)
        {
            // Checked once per second, because of the wait at the end of the loop.
            if (!UiManager.Instance.IsInternetAvailable())
            {
                Debug.LogWarning($"{TAG} Connectivity lost mid-request.");
                // Clearing currentRequest before Abort makes ResponseCallback drop the library's
                // aborted callback as stale, so the null report below is the only report for this
                // request.
                if (currentRequest == watchedRequest) currentRequest = null;
                try { watchedRequest.Abort(); }
                catch (Exception ex) { Debug.LogWarning($"{TAG} Abort failed: {ex.Message}"); }

                // Mirrors the offline branch of APIforGetSplash, including the choice between a
                // silent null and the no-internet screen.
                if (!showNoInternetPopup)
                {
                    Debug.LogWarning($"{TAG} Skipping silently (popup suppressed for this caller).");
                    onSplashComplete?.Invoke(null);
                    yield break;
                }

                Debug.LogWarning($"{TAG} Showing No Internet Screen.");
                UiManager.Instance.SetLoadingScreen(false);
                if (OTPScreenScript.Instance != null) OTPScreenScript.Instance.ResetVerifyLoadingState();
                UiManager.Instance.SetNoInternetScreen(true, false);
                // Rebinds the connect button so a later tap replays the cached call.
                UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
                onSplashComplete?.Invoke(null);
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    // ------------------------------
    // RESPONSE CALLBACK
    // ------------------------------
    void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        if (request != currentRequest) return; // Stale callback from an aborted request
        // Clearing it here also makes the watchdog loop exit on its next check.
        currentRequest = null;

        Debug.Log($"{TAG} --- Response Received ---");
        Debug.Log($"{TAG} Request State: {request.State}");

        // Every state except Aborted ends in HandleNoResponse, unless the request Finished with a
        // logical SUCCESS.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                if (response == null)
                {
                    Debug.LogError($"{TAG} Finished but HTTPResponse object is NULL.");
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"{TAG} HTTP Status Code: {response.StatusCode}");
                Debug.Log($"{TAG} Server Raw Response Text:\n{response.DataAsText}");

                // A completed transfer with an unsuccessful status is handled like a network
                // failure and shows the timeout screen.
                if (!response.IsSuccess)
                {
                    Debug.LogError($"{TAG} HTTP Unsuccessful: {response.Message}");
                    HandleNoResponse();
                    return;
                }

                try
                {
                    GameData.SplashResponse parsed =
                        JsonConvert.DeserializeObject<GameData.SplashResponse>(response.DataAsText);

                    if (parsed != null)
                    {
                        Debug.Log($"{TAG} JSON Deserialized. Response Code: {parsed.response_code}");

                        // Only the exact string "SUCCESS" counts. Any other code, even in a valid
                        // HTTP-success body, leads to the timeout screen.
                        if (parsed.response_code == "SUCCESS")
                        {
                            Debug.Log($"{TAG} API logical SUCCESS. Updating GameData and Flags.");
                            // Stored before the popup, version-flag and callback steps, so the
                            // callback's consumers already see the updated GameData.
                            GameData.Instance.splashDetails = parsed;

                            // May open a soft or force update popup or the delete-account popup,
                            // depending on the splash data.
                            UpdateDeletePopupStatus(parsed);

                            // Check versions after successful API call
                            ProcessVersionUpdateFlags(parsed.data.version_data);

                            Debug.Log($"{TAG} Triggering onComplete callback.");
                            // A logical SUCCESS is the only path that hands a non-null response to
                            // the caller.
                            onSplashComplete?.Invoke(parsed);
                        }
                        else
                        {
                            Debug.LogError($"{TAG} API logical FAILURE. Code: {parsed.response_code}");
                            HandleNoResponse();
                        }
                    }
                    else
                    {
                        Debug.LogError($"{TAG} Deserialized SplashResponse is NULL.");
                        HandleNoResponse();
                    }
                }
                catch (Exception ex)
                {
                    // This catch also covers exceptions thrown by the popup, version-flag and
                    // callback steps above, which therefore also end at the timeout screen.
                    Debug.LogError($"{TAG} JSON Parse Error: {ex.Message}\nRaw Data: {response.DataAsText}");
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} Request State: ERROR. Internal Error: {request.Exception?.Message}");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"{TAG} Request State: CONNECTION TIMED OUT.");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request State: PROCESSING TIMED OUT.");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                // No screen and no callback here. Aborts started by the watchdog never reach this
                // case, because they are filtered out as stale.
                Debug.LogWarning($"{TAG} Request State: ABORTED.");
                // Do not trigger timeout screen usually for manual abort
                break;

            default:
                Debug.LogWarning($"{TAG} Request State: {request.State} (Unhandled).");
                HandleNoResponse();
                break;
        }
    }


    // ------------------------------
    // VERSION COMPARISON LOGIC
    // ------------------------------
    private void ProcessVersionUpdateFlags(GameData.MasterVersionData vData)
    {
        // The early returns leave the GameSessionManager flags at whatever values they held
        // before.
        if (vData == null)
        {
            Debug.LogWarning($"{TAG} ProcessVersionUpdateFlags: version_data is NULL. Skipping flag updates.");
            return;
        }

        if (DatabaseManager.Instance == null)
        {
            Debug.LogWarning($"{TAG} ProcessVersionUpdateFlags: DatabaseManager.Instance is NULL. Skipping flag updates.");
            return;
        }

        // The flags start false, so a category that is missing or has a blank version in the
        // server data counts as up to date.
        bool isCarRelatedUpdateNeeded = false;
        bool isDriverRelatedUpdateNeeded = false;
        bool isTrackRelatedUpdateNeeded = false;

        // --- CAR (category 1) ---
        if (!string.IsNullOrEmpty(vData.car?.version))
        {
            // The local category version is converted to text so it goes through the same string
            // comparison as the server value.
            string localVersion = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_CARS).ToString();
            bool isEqual = AreVersionsEqual(vData.car.version, localVersion);
            Debug.Log($"{TAG} 🔍 Car Version - Server: {vData.car.version}, Local: {localVersion}, Match: {isEqual}");
            // Car and car texture share one flag: the texture block below ORs into it. For
            // example, car 2.0 matches and texture 1.3 differs from 1.2, so the flag is true.
            isCarRelatedUpdateNeeded = !isEqual;
        }

        // --- CAR TEXTURE (category 2) ---
        if (!string.IsNullOrEmpty(vData.car_texture?.version))
        {
            string localVersion = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TEXTURES).ToString();
            bool isEqual = AreVersionsEqual(vData.car_texture.version, localVersion);
            Debug.Log($"{TAG} 🔍 CarTexture Version - Server: {vData.car_texture.version}, Local: {localVersion}, Match: {isEqual}");

            // The OR keeps a mismatch already found for the car category. Plain assignment would
            // let a matching texture clear it.
            isCarRelatedUpdateNeeded = isCarRelatedUpdateNeeded || !isEqual;
        }

        // --- DRIVER TEXTURE (category 4) ---
        if (!string.IsNullOrEmpty(vData.driver_texture?.version))
        {
            string localVersion = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVER_TEXTURES).ToString();
            bool isEqual = AreVersionsEqual(vData.driver_texture.version, localVersion);
            Debug.Log($"{TAG} 🔍 DriverTexture Version - Server: {vData.driver_texture.version}, Local: {localVersion}, Match: {isEqual}");
            // Driver updates depend on the driver texture category alone.
            isDriverRelatedUpdateNeeded = !isEqual;
        }

        // --- TRACK (category 5) ---
        if (!string.IsNullOrEmpty(vData.track?.version))
        {
            string localVersion = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACKS).ToString();
            bool isEqual = AreVersionsEqual(vData.track.version, localVersion);
            Debug.Log($"{TAG} 🔍 Track Version - Server: {vData.track.version}, Local: {localVersion}, Match: {isEqual}");
            // Track and track texture combine through the OR below, the same way as the two car
            // categories.
            isTrackRelatedUpdateNeeded = !isEqual;
        }

        // --- TRACK TEXTURE (category 6) ---
        if (!string.IsNullOrEmpty(vData.track_texture?.version))
        {
            string localVersion = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACK_TEXTURES).ToString();
            bool isEqual = AreVersionsEqual(vData.track_texture.version, localVersion);
            Debug.Log($"{TAG} 🔍 TrackTexture Version - Server: {vData.track_texture.version}, Local: {localVersion}, Match: {isEqual}");
            isTrackRelatedUpdateNeeded = isTrackRelatedUpdateNeeded || !isEqual;
        }

        // Update GameSessionManager flags
        GameSessionManager.Instance.isCarUpdateNeeded = isCarRelatedUpdateNeeded;
        // All three flags are written every time this runs, so a false result replaces a true from
        // an earlier splash call.
        GameSessionManager.Instance.isDriverUpdateNeeded = isDriverRelatedUpdateNeeded;
        GameSessionManager.Instance.isTrackUpdateNeeded = isTrackRelatedUpdateNeeded;

        Debug.Log($"{TAG} 📊 Flags Evaluated (Version Comparison):" +
                  $"\n - Car Update Needed: {isCarRelatedUpdateNeeded}" +
                  $"\n - Driver Update Needed: {isDriverRelatedUpdateNeeded}" +
                  $"\n - Track Update Needed: {isTrackRelatedUpdateNeeded}");
    }

    /// <summary>
    /// Version equality on the major.minor depth of both versions, with a numeric or string fallback.
    /// </summary>
    private bool AreVersionsEqual(string serverVersion, string localVersion)
    {
        // Both sides are compared at major.minor depth. For example, server "2.1.5" against local
        // "2" gives "2.1" against "2.0", which is unequal. Server "3" against local "3.0.7" gives
        // "3.0" against "3.0", which is equal.
        try
        {
            // A null side becomes "0", which normalizes to the "0.0" value that sends the
            // comparison to the plain string fallback.
            string serverVer = serverVersion?.ToString().Trim() ?? "0";
            string localVer = localVersion?.ToString().Trim() ?? "0";

            string normalizedServer = NormalizeVersion(serverVer);
            string normalizedLocal = NormalizeVersion(localVer);

            Debug.Log($"{TAG} 🔄 Version Normalization - Server: '{serverVer}' -> '{normalizedServer}', Local: '{localVer}' -> '{normalizedLocal}'");

            // "0.0" is treated as missing. Inputs such as "0" or "0.0.4" reach it as well and fall
            // back to a case-insensitive comparison of the trimmed strings, so "0" against "0.0"
            // counts as unequal.
            if (string.IsNullOrWhiteSpace(normalizedServer) || normalizedServer == "0.0")
            {
                Debug.LogWarning($"{TAG} ⚠️ Invalid normalized server version: '{normalizedServer}', using fallback");
                return serverVer.Equals(localVer, StringComparison.OrdinalIgnoreCase);
            }

            // For example, a local "0" against server "1.2" falls back to string comparison,
            // returns false, and marks the category for update.
            if (string.IsNullOrWhiteSpace(normalizedLocal) || normalizedLocal == "0.0")
            {
                Debug.LogWarning($"{TAG} ⚠️ Invalid normalized local version: '{normalizedLocal}', using fallback");
                return serverVer.Equals(localVer, StringComparison.OrdinalIgnoreCase);
            }

            // The Version constructor throws on non-numeric or out-of-range parts, such as "1.a"
            // or "1.", which moves control to the catch below.
            Version server = new Version(normalizedServer);
            Version local = new Version(normalizedLocal);

            bool isEqual = server.Equals(local);

            if (!isEqual)
            {
                Debug.Log($"{TAG} 📌 Version Mismatch Details - Server: {serverVer} (normalized: {normalizedServer}, Major:{server.Major}, Minor:{server.Minor}), Local: {localVer} (normalized: {normalizedLocal}, Major:{local.Major}, Minor:{local.Minor})");
            }
            else
            {
                Debug.Log($"{TAG} ✅ Version Match - Server: {serverVer}, Local: {localVer}");
            }

            return isEqual;
        }
        catch (Exception ex)
        {
            // Recomputes the trimmed strings because the try block's locals are out of scope here.
            // A float parse (using the current culture) handles values such as "99999999999",
            // which overflow Version but parse as numbers. Anything else is compared as text.
            Debug.LogWarning($"{TAG} ⚠️ Version parse failed, using numeric comparison. Error: {ex.Message}");

            string serverVer = serverVersion?.ToString().Trim() ?? "0";
            string localVer = localVersion?.ToString().Trim() ?? "0";

            if (float.TryParse(serverVer, out float serverNum) && float.TryParse(localVer, out float localNum))
            {
                bool isEqual = serverNum == localNum;
                Debug.Log($"{TAG} 📌 Numeric Fallback Comparison - Server: {serverNum}, Local: {localNum}, Match: {isEqual}");
                return isEqual;
            }

            bool stringEqual = serverVer.Equals(localVer, StringComparison.OrdinalIgnoreCase);
            Debug.Log($"{TAG} 📌 String Fallback Comparison - Server: {serverVer}, Local: {localVer}, Match: {stringEqual}");
            return stringEqual;
        }
    }

    /// <summary>
    /// Trims to major.minor depth: "1" → "1.0", "2.0.0" → "2.0", "2.0" → "2.0". Missing/empty → "0.0" sentinel.
    /// </summary>
    private string NormalizeVersion(string version)
    {
        // Blank input returns "0.0", which AreVersionsEqual then treats as invalid.
        if (string.IsNullOrWhiteSpace(version))
            return "0.0";

        version = version.Trim();

        if (string.IsNullOrEmpty(version))
            return "0.0";

        // Splitting "1.2.3" gives three parts and returns "1.2". "1." gives "1" and "", which
        // returns "1.", and that later fails Version parsing.
        string[] parts = version.Split('.');

        if (parts.Length == 1)
            return parts[0] + ".0";
        else if (parts.Length >= 2)
            return parts[0] + "." + parts[1];
        else
            return "0.0";
    }

    /// <summary>
    /// Update popups take precedence. When a soft or force popup opens, the method returns before
    /// the inactive-user check, so CanShowDeletePopup keeps its previous value.
    /// </summary>
    private void UpdateDeletePopupStatus(GameData.SplashResponse response)
    {
        GameData.SplashContentData splashData = response?.data?.splash_data;

        // Without splash data, nothing is shown and CanShowDeletePopup is left unchanged.
        if (splashData == null)
            return;

        string serverVersion = splashData.version_number;
        string releaseMode = splashData.app_release_mode;

        // The installed build's version string, passed as the local side of the comparison below.
        string applicationVersion = UnityEngine.Application.version;

        Debug.Log($"Saved Version : {applicationVersion}");
        Debug.Log($"Server Version : {serverVersion}");
        Debug.Log($"Release Mode : {releaseMode}");

        // If server version is greater than installed version
        if (IsServerVersionGreater(applicationVersion, serverVersion))
        {
            // A newer server version with a release mode other than soft or force, including null,
            // falls through to the account check without any update popup.
            if (string.Equals(releaseMode, "soft", StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log("Opening Soft Update Popup");
                NavigationDirector.Instance.ShowSoftUpdatePopupOnce();
                return;
            }
            else if (string.Equals(releaseMode, "force", StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log("Opening Force Update Popup");
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.forceUpdatePopupForForce);
                return;
            }
        }

        GameData.UserActiveData userData = splashData.user_data;
        // The user counts as inactive only with a non-blank user_id and a user_status equal to
        // "inactive", ignoring case.
        bool userInactive = userData != null
            && !string.IsNullOrWhiteSpace(userData.user_id)
            && string.Equals(userData.user_status, "inactive", StringComparison.OrdinalIgnoreCase);

        // Written on every call that reaches this point, so an active user clears an earlier true.
        GameData.Instance.CanShowDeletePopup = userInactive;

        if (userInactive)
        {
            Debug.Log("Opening Delete Account Popup");
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.deleteAccountAlertPopup);
        }

        Debug.Log($"CanShowDeletePopup : {userInactive}");
    }


    private bool IsServerVersionGreater(string localVersion, string serverVersion)
    {
        if (string.IsNullOrWhiteSpace(serverVersion))
        {
            Debug.LogWarning("Server version is null or empty. Skipping update check.");
            return false;
        }

        if (string.IsNullOrWhiteSpace(localVersion))
        {
            Debug.LogError("Local application version is null or empty. Cannot compare.");
            return false;
        }

        // Ensure both have at least Major.Minor format
        if (!localVersion.Contains(".")) localVersion += ".0";
        // A bare major such as "7" fails Version.TryParse, which needs at least two components, so
        // ".0" is appended to each side.
        if (!serverVersion.Contains(".")) serverVersion += ".0";

        // Missing build and revision parts parse as -1 and are raised to 0. Without this, "1.2.0"
        // would compare greater than "1.2" and trigger an update popup for an equal version.
        if (Version.TryParse(localVersion, out Version currentVersion) &&
            Version.TryParse(serverVersion, out Version newVersion))
        {
            // ✅ Normalize to only Major.Minor.Build.Revision, ignoring extra components
            Version normalizedCurrent = new Version(
                major: currentVersion.Major,
                minor: currentVersion.Minor,
                build: Math.Max(0, currentVersion.Build),
                revision: Math.Max(0, currentVersion.Revision)
            );

            Version normalizedNew = new Version(
                major: newVersion.Major,
                minor: newVersion.Minor,
                build: Math.Max(0, newVersion.Build),
                revision: Math.Max(0, newVersion.Revision)
            );

            return normalizedNew > normalizedCurrent;
        }

        // Strings such as "1.0-beta" fail parsing and are treated as no update, so no update popup
        // appears.
        Debug.LogWarning($"Invalid version format detected. Local: '{localVersion}', Server: '{serverVersion}'. Treating as no update.");
        return false;
    }

    // ------------------------------
    // HANDLE NO RESPONSE
    // ------------------------------
    /// <summary>
    /// Shows the Connection-Timeout retry screen and reports the failure to the caller.
    /// </summary>
    void HandleNoResponse()
    {
        Debug.LogWarning($"{TAG} Handling No Response/Error. Displaying Timeout Popup.");

        // Loaders are reset first so the timeout screen is not shown on top of a spinner.
        UiManager.Instance.SetLoadingScreen(false);
        if (OTPScreenScript.Instance != null) OTPScreenScript.Instance.ResetVerifyLoadingState();

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces whatever retry handler was bound before, so the timeout screen's retry button
        // now replays this class's cached call.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;

        // The caller still gets null even though a retry may later deliver a real response to the
        // same callback.
        onSplashComplete?.Invoke(null);
    }


    // ------------------------------
    // RETRY / CONNECT CALLBACKS
    // ------------------------------
    /// <summary>
    /// Retry from the Connection-Timeout screen; retries the request with the cached arguments
    /// when online, otherwise keeps the timeout screen up.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Clicked on Timeout Screen.");

        // Replays the arguments captured by the most recent APIforGetSplash call, including its
        // popup setting.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet available. Hiding UI and retrying API.");
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetSplash(cachedPayload, onSplashComplete, cachedShowNoInternetPopup);
        }
        else
        {
            Debug.LogWarning($"{TAG} Retry clicked but Internet is still unavailable.");
            // Offline, the timeout screen stays visible with its retry handler still bound, so the
            // player can tap again.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Connect from the No-Internet screen; retries the request when online, otherwise checks again after a delay.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} Connect Clicked on No Internet Screen.");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet available. Hiding UI and retrying API.");
            // The screen is hidden before the replay. If the device goes offline again,
            // APIforGetSplash shows the screen again.
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetSplash(cachedPayload, onSplashComplete, cachedShowNoInternetPopup);
        }
        else
        {
            Debug.LogWarning($"{TAG} Connect clicked but Internet is still unavailable. Checking with delay...");
            // The screen is swapped for the loader so the delayed check appears as progress rather
            // than an unresponsive button.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            // Invoke looks the method up by name after 0.4 s, so renaming
            // CheckInternetWithDelayCallBack breaks it without a compile error.
            Invoke("CheckInternetWithDelayCallBack", 0.4f);
        }
    }

    /// <summary>
    /// Runs after a delay so the player perceives the loader.
    /// </summary>
    void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Executing Delayed Internet Check...");

        // Second check after the delay. If the device is online, the loader is cleared and the
        // cached call is replayed.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored after delay.");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);
            APIforGetSplash(cachedPayload, onSplashComplete, cachedShowNoInternetPopup);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet still not available after delay. Showing No Internet Screen again.");
            // Still offline, so the no-internet screen comes back. The connect handler is not
            // reassigned here.
            UiManager.Instance.SetNoInternetScreen(true, false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
