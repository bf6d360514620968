/*
 * Singleton MonoBehaviour that checks connectivity, free storage and free memory, and shows or
 * hides popups found by name in the active scene. When a check fails, the caller's retry callback
 * is stored in a public Action field, and the popup's button handlers later run or drop it. The
 * no-internet and connection-timeout popups share one coroutine that ticks once a second, updates
 * their attempt and timer texts, and every fifth tick fires the matching retry handler once the
 * device is reachable. The low-memory flow raises a static abort flag on DatabaseManager, which
 * its button handlers and dashboard cleanup lower again.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class UiManager : MonoBehaviour
{
	/// <summary>
	/// Each GuardInternetConnection failure overwrites this, even with null;
	/// NoInternetPopupRetryBtn runs it after closing the popup, including when the auto-retry loop
	/// presses Retry.
	/// </summary>
	public System.Action noInternetConnectAction;
	/// <summary>
	/// This class only invokes and clears this callback; ConnectionTimeoutRetryBtn runs it after
	/// closing the timeout popup.
	/// </summary>
	public System.Action connectionTimeoutRetryAction;
	public System.Action imagedownloaderAction;
	/// <summary>
	/// The three callbacks below run right after the matching *Event method has shown its popup.
	/// </summary>
	public Action deleteNotificationAction;
	public Action viewNotificationDetailsAction;
	public Action deleteAccountAction;
	public Action insufficientStorageRetryAction;
    public Action lowMemoryRetryAction;

    /// <summary>
    /// Non-null while the shared auto-retry loop runs; StartAutoRetry checks it so the two network
    /// popups never run two loops at once.
    /// </summary>
    private Coroutine autoRetryCoroutine;
    /// <summary>
    /// Reset to 1 on every start and stop, and raised by one every AutoRetryIntervalSeconds ticks;
    /// shown as "Retrying attempt : N".
    /// </summary>
    private int retryAttemptCount;
    private float totalRetryElapsedSeconds;
    private const float AutoRetryIntervalSeconds = 5f;
    private const string AttemptTextName = "AttemptText";
    private const string RetryTimerTextName = "RetryTimerText";
    /// <summary>
    /// Both network popups open only when the active scene has this name; hiding them works in any
    /// scene.
    /// </summary>
    private const string PopupOnlyScene = "MainMenuScene";

    /// <summary>
    /// A single wait object is reused on every tick instead of allocating a new one each second.
    /// </summary>
    private readonly WaitForSecondsRealtime retryTickWait = new WaitForSecondsRealtime(1f);

    public static UiManager Instance { get; private set; }

    void Awake()
    {
	    // The first instance wins; any later copy destroys its whole GameObject before touching
	    // Instance or the abort flag.
	    if (Instance != null)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    Instance = this;
	    DatabaseManager.isLowMemoryAbort = false;
    }

    public bool IsInternetAvailable()
    {
	    // Reports only whether the device has a network route, not whether the backend answers.
	    return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public IEnumerator CheckInternetAvailable(System.Action<bool> onResult)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            onResult?.Invoke(false);
            yield break;
        }

        // Sends an HTTP HEAD request to the API root to check that the backend
        // is actually reachable, not just that a network interface is up.
        string probeHost = BaseApiManager.GetApiRootUrl();
        using (UnityWebRequest req = UnityWebRequest.Head(probeHost))
        {
            // Timeout is in seconds, so an unreachable host yields false after about five seconds.
            req.timeout = 5;
            yield return req.SendWebRequest();
            // Any HTTP response (even an error status) means the server is
            // reachable; connection and data-processing errors mean it is not.
            bool reachable = req.result == UnityWebRequest.Result.Success
                          || req.result == UnityWebRequest.Result.ProtocolError;
            onResult?.Invoke(reachable);
        }
    }

	public bool GuardInternetConnection(System.Action retryAction = null)
	{
		if (IsInternetAvailable())
		{
			return true;
		}

		// The stored callback is replaced and false is returned even if SetNoInternetScreen
		// declines to open the popup outside the main menu scene.
		noInternetConnectAction = retryAction;
		SetNoInternetScreen(true);
		return false;
	}

	/// <summary>
	/// Checks free space against the default threshold of 200 MB.
	/// </summary>
	public bool GuardStorageAvailable(System.Action retryAction = null)
	{
		return GuardStorageAvailable(209715200L, retryAction);
	}

	/// <summary>
	/// Returns true when device has at least <paramref name="minRequiredBytes"/>
	/// of free space. Otherwise shows the InsufficientStoragePopup and stashes
	/// <paramref name="retryAction"/> so the popup's Retry button can re-trigger
	/// the original action.
	/// </summary>
	public bool GuardStorageAvailable(long minRequiredBytes,
	                                  System.Action retryAction = null)
	{
		if (DeviceStorageHelper.HasEnoughFreeSpace(minRequiredBytes))
		{
			return true;
		}

		// A later guard failure replaces this callback, so only the latest caller is retried.
		insufficientStorageRetryAction = retryAction;
		SetInsufficientStorageScreen(true);
		return false;
	}

	/// <summary>
	/// Toggles the InsufficientStoragePopup root GameObject, looked up by name
	/// in the active scene.
	/// </summary>
	public void SetInsufficientStorageScreen(bool status)
	{
		GameObject insufficientStorageScreen = FindObjectByName("InsufficientStoragePopup");
		if (insufficientStorageScreen != null)
			insufficientStorageScreen.SetActive(status);
	}

	/// <summary>
	/// Returns true when device has at least 1 GB of available memory.
	/// Otherwise shows LowMemoryPopup and stashes <paramref name="retryAction"/>
	/// so the popup can retry.
	/// </summary>
	public bool GuardLowMemory(System.Action retryAction = null)
	{
		if (DeviceMemoryHelper.HasEnoughAvailableMemory(1073741824L))
			return true;

		lowMemoryRetryAction = retryAction;
		// Stays raised until Close, Continue or the dashboard cleanup lowers it.
		DatabaseManager.isLowMemoryAbort = true;
		SetLowMemoryScreen(true);
		return false;
	}

	private bool CanShowLowMemoryPopup()
	{
		return !string.IsNullOrEmpty(PlayerPrefs.GetString("user_id", "")) &&
		       AppSessionManager.IsOnboardingCompleted();
	}

	public void SetLowMemoryScreen(bool status)
	{
		GameObject lowMemoryScreen = FindObjectByName("LowMemoryPopup");
		if (lowMemoryScreen != null)
			lowMemoryScreen.SetActive(status);
	}

	public void LowMemoryPopupCloseBtn()
	{
		SetLowMemoryScreen(false);
		DatabaseManager.isLowMemoryAbort = false;
		lowMemoryRetryAction = null;
	}

	/// <summary>
	/// Low-memory popup: close without retry.
	/// </summary>
	public void LowMemoryPopupDashboardBtn()
	{
		SetLowMemoryScreen(false);
		// Unlike Close, the abort flag stays raised here until LowMemoryCleanupAndGoToDashboard
		// finishes.
		lowMemoryRetryAction = null;
		StartCoroutine(LowMemoryCleanupAndGoToDashboard());
	}

	/// <summary>
	/// Low-memory popup: close and retry the aborted download.
	/// </summary>
	public void LowMemoryPopupContinueBtn()
	{
		SetLowMemoryScreen(false);
		DatabaseManager.isLowMemoryAbort = false;
		// The callback is not cleared after it runs, so pressing Continue again runs it again.
		lowMemoryRetryAction?.Invoke();
	}

	/// <summary>
	/// Frees memory in steps: unload loaded bundles, clear the prefab pool, sweep image references,
	/// wait for Resources.UnloadUnusedAssets, then GC.Collect so the released objects can be
	/// collected. After resetting session data it waits five realtime seconds, opens the dashboard
	/// with history cleared, and only then lowers the abort flag.
	/// </summary>
	private IEnumerator LowMemoryCleanupAndGoToDashboard()
	{
		if (DatabaseManager.Instance != null)
			DatabaseManager.Instance.UnloadAllLoadedAssetBundles(false);

		if (BundlePrefabPool.Instance != null)
			BundlePrefabPool.Instance.ClearPool();

		if (ImageDownloader.Instance != null)
			ImageDownloader.Instance.SweepDestroyedImageReferences();

		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
		GameData.Instance?.ResetUserSession();
		GameData.Instance?.ClearPreGameplayData();

		yield return new WaitForSecondsRealtime(5f);

		if (NavigationDirector.Instance != null)
			NavigationDirector.Instance.ClearHistoryAndPush(NavigationDirector.UIScreen.dashBoardScreen);

		DatabaseManager.isLowMemoryAbort = false;
	}

	/// <summary>
	/// Start the once-a-second attempt counter for whichever network popup
	/// just opened. Safe to call repeatedly (no-op if already running).
	/// </summary>
	void StartAutoRetry()
	{
		// A second popup opening while the loop runs keeps the current count and timer.
		if (autoRetryCoroutine != null) return;
		retryAttemptCount = 1;
		totalRetryElapsedSeconds = 0f;
		UpdateAttemptTexts();
		UpdateRetryTimerTexts();
		autoRetryCoroutine = StartCoroutine(AutoRetryRoutine());
	}

	/// <summary>
	/// Stop the attempt counter and reset it. Called when a popup closes.
	/// </summary>
	void StopAutoRetry()
	{
		if (autoRetryCoroutine != null)
		{
			StopCoroutine(autoRetryCoroutine);
			autoRetryCoroutine = null;
		}
		retryAttemptCount = 1;
		totalRetryElapsedSeconds = 0f;
	}

	/// <summary>
	/// Trace: each pass waits one realtime second and adds 1 to both timers; after the fifth tick
	/// the timer reads 00:05 and the attempt goes 1→2. Retry fires only if the device is reachable
	/// at that moment. The retry handler closes its popup, which calls StopAutoRetry and ends this
	/// loop; if the callback reopens a popup, a fresh loop starts at attempt 1.
	/// </summary>
	IEnumerator AutoRetryRoutine()
	{
		float secondsSinceLastAttempt = 0f;
		while (true)
		{
			// Checked before each wait, so closing both popups by any route ends the loop within
			// one tick and resets the counters.
			if (!IsPopupActive("NoInternetPopup") && !IsPopupActive("ConnectionTimeoutPopup"))
			{
				autoRetryCoroutine = null;
				retryAttemptCount = 1;
				totalRetryElapsedSeconds = 0f;
				yield break;
			}

			yield return retryTickWait;
			totalRetryElapsedSeconds += 1f;
			secondsSinceLastAttempt += 1f;
			UpdateRetryTimerTexts();

			if (secondsSinceLastAttempt < AutoRetryIntervalSeconds)
			{
				continue;
			}

			secondsSinceLastAttempt = 0f;
			retryAttemptCount++;
			UpdateAttemptTexts();

			// Only fire the retry callback once the network is back up;
			// otherwise just keep counting.
			if (!IsInternetAvailable())
			{
				continue;
			}

			// No-internet is checked first; SetNoInternetScreen closes the timeout popup and the
			// timeout popup refuses to open over it, so normally only one is active.
			if (IsPopupActive("NoInternetPopup"))
			{
				NoInternetPopupRetryBtn();
			}
			else if (IsPopupActive("ConnectionTimeoutPopup"))
			{
				ConnectionTimeoutRetryBtn();
			}
		}
	}

	/// <summary>
	/// Uses activeSelf, so a popup counts as active even when a parent is inactive; a missing popup
	/// also logs a warning from FindObjectByName.
	/// </summary>
	bool IsPopupActive(string name)
	{
		GameObject go = FindObjectByName(name);
		return go != null && go.activeSelf;
	}

	void UpdateAttemptTexts()
	{
		SetAttemptText(FindObjectByName("NoInternetPopup"));
		SetAttemptText(FindObjectByName("ConnectionTimeoutPopup"));
	}

	void SetAttemptText(GameObject popup)
	{
		if (popup == null) return;
		// Searches inactive children too and takes the first one named AttemptText; if that one
		// has no TextMeshProUGUI, the search stops rather than trying later matches.
		foreach (Transform t in popup.GetComponentsInChildren<Transform>(true))
		{
			if (t.name != AttemptTextName) continue;
			var render = t.GetComponent<TextMeshProUGUI>();
			if (render == null) break;
			render.text = "Retrying attempt : " + retryAttemptCount;
			return;
		}
	}

	void UpdateRetryTimerTexts()
	{
		SetRetryTimerText(FindObjectByName("NoInternetPopup"));
		SetRetryTimerText(FindObjectByName("ConnectionTimeoutPopup"));
	}

	void SetRetryTimerText(GameObject popup)
	{
		if (popup == null) return;
		foreach (Transform t in popup.GetComponentsInChildren<Transform>(true))
		{
			if (t.name != RetryTimerTextName) continue;
			var render = t.GetComponent<TextMeshProUGUI>();
			if (render == null) break;

			// Example: 65 elapsed seconds gives 65/60 = 1 and 65%60 = 5, shown as "01:05"; Max
			// keeps the value from going below zero.
			int totalSeconds = Mathf.Max(0, Mathf.CeilToInt(totalRetryElapsedSeconds));
			int minutes = totalSeconds / 60;
			int seconds = totalSeconds % 60;
			render.text = minutes.ToString("00") + ":" + seconds.ToString("00");
			return;
		}
	}

    public GameObject GetLoadingScreen()
    {
	    // Unity's == treats a destroyed object as null, so a destroyed cached screen causes a
	    // fresh lookup by name.
	    if (_cachedLoadingScreen == null)
	    {
		    _cachedLoadingScreen = FindObjectByName("LoadingScreen");
	    }

	    return _cachedLoadingScreen;
    }

    private GameObject _cachedLoadingScreen;


    public void SetLoadingScreen(bool status)
    {
		Debug.Log("SetLoadingScreen : " + status);
	    GameObject loadingScreen = GetLoadingScreen();
	    if (loadingScreen != null)
	    {
		    loadingScreen.SetActive(status);
	    }
	    else
	    {
		    Debug.LogWarning("Loading screen GameObject is not assigned.");
	    }
    }

        /// <summary>
        /// Looked up by name on every call, unlike the cached loading screen.
        /// </summary>
        public void SetRejoinLoadingBar(bool status)
    {
		Debug.Log("SetRejoinLoadingBar : " + status);
	    GameObject rejoinLoadingBar = FindObjectByName("RejoinLoadingBar");
	    if (rejoinLoadingBar != null)
	    {
		    rejoinLoadingBar.SetActive(status);
	    }
	    else
	    {
		    Debug.LogWarning("RejoinLoadingBar GameObject is not assigned.");
	    }
    }
	public void SetNoInternetScreen(bool status, bool showCloseButton = true)
    {
		if (status)
		{
			// Only opening is gated by scene; closing always goes ahead so the auto-retry loop can
			// stop.
			if (SceneManager.GetActiveScene().name != PopupOnlyScene)
			{
				Debug.LogWarning($"SetNoInternetScreen(true) ignored - active scene is '{SceneManager.GetActiveScene().name}', not '{PopupOnlyScene}'.");
				return;
			}
		}


		if(status)
        {
			// Closing the timeout popup first also runs StopAutoRetry, so the StartAutoRetry below
			// begins a fresh count at attempt 1.
			SetConnectionTimeoutScreen(false, false);
			if (NavigationDirector.Instance != null &&
			    NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterLoading))
			{
				NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterLoading);
			}
		}
		GameObject noInternetScreen = FindObjectByName("NoInternetPopup");
		if (noInternetScreen != null)
		{
			// Applied when hiding too; since showCloseButton defaults to true, a plain close
			// restores the close button for the next opening.
			SetNoInternetCloseButtonVisible(noInternetScreen, showCloseButton);
			noInternetScreen.SetActive(status);

			if (status)
			{
				StartAutoRetry();
			}
			else
			{
				StopAutoRetry();
			}
		}
		else
		{
			Debug.LogWarning("No internet screen GameObject is not assigned.");
		}
    }

	/// <summary>
	/// A child is treated as a close control if its name matches one of the listed names, ignoring
	/// case, or if it has a Button and its name contains "close". Then the nearest Button on it or
	/// an ancestor below the popup root is toggled, so an icon named Closeicon under a Button hides
	/// the whole button, not just the icon.
	/// </summary>
	private void SetNoInternetCloseButtonVisible(GameObject noInternetScreen, bool isVisible)
	{
		Transform[] transforms = noInternetScreen.GetComponentsInChildren<Transform>(true);
		foreach (Transform child in transforms)
		{
			if (child == noInternetScreen.transform)
			{
				continue;
			}

			bool isExplicitCloseObject =
				child.name.Equals("CloseButton", StringComparison.OrdinalIgnoreCase) ||
				child.name.Equals("CloseBtn", StringComparison.OrdinalIgnoreCase) ||
				child.name.Equals("CloseIcon", StringComparison.OrdinalIgnoreCase) ||
				child.name.Equals("Closeicon", StringComparison.OrdinalIgnoreCase) ||
				child.name.Equals("closeBtn", StringComparison.OrdinalIgnoreCase);
			bool isCloseButtonObject =
				child.GetComponent<Button>() != null &&
				child.name.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0;

			if (!isExplicitCloseObject && !isCloseButtonObject)
			{
				continue;
			}

			Transform objectToToggle = child;
			Button button = null;
			Transform current = child;
			while (current != null && current != noInternetScreen.transform)
			{
				button = current.GetComponent<Button>();
				if (button != null)
				{
					break;
				}

				current = current.parent;
			}

			if (button != null)
			{
				objectToToggle = button.transform;
			}

			objectToToggle.gameObject.SetActive(isVisible);
		}
	}

    public void SetConnectionTimeoutScreen(bool status, bool isEnableError = false)
    {
        if (status)
        {
			if (SceneManager.GetActiveScene().name != PopupOnlyScene)
            {
				Debug.LogWarning($"SetConnectionTimeoutScreen(true) ignored - active scene is '{SceneManager.GetActiveScene().name}', not '{PopupOnlyScene}'.");
				return;
			}

			GameObject noIntScreen = FindObjectByName("NoInternetPopup");
		    // No-internet has priority: while it is showing, a timeout request is ignored and the
		    // timeout callback never gets a chance to run.
		    if (noIntScreen != null && noIntScreen.activeSelf)
            {
				return;
            }
        }

		GameObject connectionTimeoutScreen = FindObjectByName("ConnectionTimeoutPopup");
		if (connectionTimeoutScreen != null)
		{
			connectionTimeoutScreen.SetActive(status);

			if (status)
			{
				StartAutoRetry();
			}
			else
			{
				StopAutoRetry();
			}

			if (isEnableError)
			{
				// Fixed path: the fourth child of the popup's first child holds the error
				// TextMeshProUGUI, enabled on open and disabled on close.
				Transform errorImage = connectionTimeoutScreen.transform.GetChild(0).GetChild(3).gameObject.transform;
				if (errorImage != null)
				{
					errorImage.gameObject.GetComponent<TextMeshProUGUI>().enabled = status;
				}
				else
				{
					Debug.LogWarning("ErrorText not found inside ConnectionTimeoutPopup.");
				}
			}

		}
		else
		{
			Debug.LogWarning("ConnectionTimeoutPopup not found.");
		}
    }

    public void SetDeleteNotificationScreen(GameData.NotificationListData data, NotificationItemUI card, bool deleteEnalbled)
    {
        GameObject delpopup = FindObjectByName("DeleteNotificationPopup");
        if (delpopup != null)
        {
            // The popup object is activated before its Show is called with the notification data.
            delpopup.SetActive(true);
			DeleteNotificationPopup.Instance.Show(data, card, deleteEnalbled);
        }
        else
        {
            Debug.LogWarning("DeleteNotificationPopup not found.");
        }
    }

    public void ResetLoginUIIfActive()
    {
		Debug.Log("ResetLoginUIIfActive");
        // Resets only when the login screen is active in the hierarchy; otherwise nothing happens.
        if (LoginScreenScript.instance != null && LoginScreenScript.instance.gameObject.activeInHierarchy)
        {
			Debug.Log("ResetLoginUIIfActive_1");
			LoginScreenScript.instance.ResetContinueLoadingState();
        }
    }

	public void SetDeleteAccountScreen()
	{
		GameObject delpopup = FindObjectByName("DeleteAccountPopup");
		if (delpopup != null)
		{
			delpopup.SetActive(true);
			DeleteAccountPopup.Instance.Show(null, null, false);
		}
		else
		{
			Debug.LogWarning("DeleteAccountPopup not found.");
		}
	}

	public void SetViewNotificationDetailsScreen(GameData.NotificationListData data, NotificationItemUI card)
	{
		GameObject viewpopup = FindObjectByName("ViewNotificationDetailsPopup");
		if (viewpopup != null)
		{
			viewpopup.SetActive(true);
			ViewNotificationDetailsPopup.Instance.Show(data, card);
		}
		else
		{
			Debug.LogWarning("ViewNotificationDetailsPopup not found.");
		}
	}

	public void NoInternetPopupRetryBtn()
    {
		Debug.Log("NoInternetPopupRetryBtn");
		// Closing before the callback stops the auto-retry loop, so a callback that fails again
		// can reopen the popup with a fresh counter.
		SetNoInternetScreen(false);
		noInternetConnectAction?.Invoke();
	}

	public void ConnectionTimeoutRetryBtn()
	{
		Debug.Log("ConnectionTimeoutRetryBtn");
		// isEnableError is false, so closing leaves the error text component as it was.
		SetConnectionTimeoutScreen(false, false);
		connectionTimeoutRetryAction?.Invoke();
	}
	/// <summary>
	/// Retry handler for the InsufficientStoragePopup. Closes the popup and
	/// re-runs whatever callback the calling site passed to
	/// <see cref="GuardStorageAvailable(long, System.Action)"/>; if that
	/// callback runs the guard again, the popup reappears while space is
	/// still insufficient.
	/// </summary>
	public void InsufficientStoragePopupRetryBtn()
	{
		SetInsufficientStorageScreen(false);
		// Clear BEFORE invoking so the re-triggered guard gets a clean slot
		// for its own retry callback rather than re-firing the stale one.
		var retry = insufficientStorageRetryAction;
		insufficientStorageRetryAction = null;
		retry?.Invoke();
	}

	/// <summary>
	/// Close handler for the InsufficientStoragePopup. Dismisses the popup,
	/// drops the stashed retry callback, cancels all pending downloads and
	/// navigates back.
	/// </summary>
	public void InsufficientStoragePopupCloseBtn()
	{
		// Close gives up on the operation: the callback is dropped, pending downloads are
		// cancelled and navigation goes back one step.
		SetInsufficientStorageScreen(false);
		insufficientStorageRetryAction = null;

		if (DatabaseManager.Instance != null)
			DatabaseManager.Instance.CancelAllDownloads();

		if (NavigationDirector.Instance != null)
			NavigationDirector.Instance.GoBack();
	}

	/// <summary>
	/// "Free Up" button handler. Calls <see cref="OpenDeviceStorageSettings"/>,
	/// closes the popup, cancels all pending downloads and navigates back.
	/// </summary>
	public void InsufficientStoragePopupManageBtn()
	{
		// Apart from this call, the steps match InsufficientStoragePopupCloseBtn.
		OpenDeviceStorageSettings();

		SetInsufficientStorageScreen(false);
		insufficientStorageRetryAction = null;

		if (DatabaseManager.Instance != null)
			DatabaseManager.Instance.CancelAllDownloads();

		if (NavigationDirector.Instance != null)
			NavigationDirector.Instance.GoBack();
	}

	void OpenDeviceStorageSettings()
	{
	}

	/// <summary>
	/// The next three methods show their popup first, then run the optional matching callback.
	/// </summary>
	public void DeleteNotificationEvent(GameData.NotificationListData data,NotificationItemUI card, bool deleteEnalbled)
	{
		Debug.Log("DeleteNotificationEvent");
		SetDeleteNotificationScreen(data, card, deleteEnalbled);
		deleteNotificationAction?.Invoke();
	}

	public void ViewNotificationDetailsEvent(GameData.NotificationListData data, NotificationItemUI card)
	{
		Debug.Log("ViewNotificationDetailsEvent");
		SetViewNotificationDetailsScreen(data, card);
		viewNotificationDetailsAction?.Invoke();
	}

	public void DeleteAccountEvent()
	{
		Debug.Log("DeleteAccountEvent");
		SetDeleteAccountScreen();
		deleteAccountAction?.Invoke();
	}

	public void CloseAllPopupsForNotification(params GameObject[] exclude)
	{
		// Order matters: navigation popups close first, then the storage and memory popups through
		// their close handlers, so storage also cancels downloads and goes back and memory lowers
		// the abort flag, and last any remaining active children of the two containers.
		if (NavigationDirector.Instance != null)
			NavigationDirector.Instance.CloseAllPopups();

		if (IsPopupActive("InsufficientStoragePopup"))
			InsufficientStoragePopupCloseBtn();

		if (IsPopupActive("LowMemoryPopup"))
			LowMemoryPopupCloseBtn();

		CloseActiveChildren(FindObjectByName("Popups"), exclude);
		CloseActiveChildren(FindObjectByName("CanvasOverlay"), exclude);
	}

	/// <summary>
	/// Only direct children are hidden; exclude entries are compared by reference, and a null array
	/// excludes nothing.
	/// </summary>
	void CloseActiveChildren(GameObject container, GameObject[] exclude)
	{
		if (container == null) return;
		Transform t = container.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject child = t.GetChild(i).gameObject;
			if (!child.activeSelf) continue;
			if (exclude != null && Array.IndexOf(exclude, child) >= 0) continue;
			child.SetActive(false);
		}
	}

	/// <summary>
	/// Rescans every root of the active scene, inactive objects included, on every call; the first
	/// object with the exact name wins, depth-first by root order.
	/// </summary>
	public GameObject FindObjectByName(string name)
    {
		Scene activeScene = SceneManager.GetActiveScene();

		GameObject[] rootObjects = activeScene.GetRootGameObjects();

		foreach (GameObject root in rootObjects)
		{
			Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
			foreach (Transform child in transforms)
			{
				if (child.name == name)
				{
					return child.gameObject;
				}
			}
		}

		Debug.LogWarning("Object with name '" + name + "' not found in the scene.");
		return null;
	}

    void OnDestroy()
    {
		// Stops the loop and drops the stored callbacks; Instance is cleared only when this is the
		// live singleton, so a destroyed duplicate does not unset it.
		StopAutoRetry();
		noInternetConnectAction = null;
		connectionTimeoutRetryAction = null;
		imagedownloaderAction = null;
		insufficientStorageRetryAction = null;
		lowMemoryRetryAction = null;
		if (Instance == this) Instance = null;
	}
}
