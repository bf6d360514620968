/*
 * Decides which screen to push when the splash finishes or a flow check is requested. If a forced
 * or soft update popup is showing, it records a pending resume and stops;
 * ResumeAfterUpdatePopupClosed later reruns it. Otherwise a stored return-to-source name can
 * redirect straight back to an earlier screen. If not, the checks run in order: ads once per
 * process, welcome, profile, a dashboard shortcut for users outside the new-user flow, car and
 * driver checks, and finally marking onboarding complete. Every step that pushes a screen returns
 * right after, so one call pushes at most one screen. State lives in static fields shared by all
 * callers.
 */
using UnityEngine;

public class StartupFlowController : MonoBehaviour
{
    /// <summary>
    /// Static, so once the ads screen has been pushed this stays true for the rest of the process,
    /// and later CheckFlow calls skip the ads step.
    /// </summary>
    private static bool adsShownInThisSession = false;

    // Track whether CheckFlow was deferred by a forced-update popup that is still
    // on screen. Set inside CheckFlow when an update popup is active, and consumed
    // by ResumeAfterUpdatePopupClosed when the player closes the popup.
    private static bool startupFlowPendingResume = false;

    public static void CheckFlow()
    {
        if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.forceUpdatePopupForForce) ||
            NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.forceUpdatePopupForSoft))
        {
            // Repeated calls while the popup stays open just keep the pending flag true; no screen
            // is pushed until ResumeAfterUpdatePopupClosed runs.
            Debug.Log("\u26d4 FLOW: Update popup active - deferring navigation.");
            startupFlowPendingResume = true;
            return;
        }

        if (GameSessionManager.Instance.returnToSourceScreen)
        {
            // The source is matched by exact string. Only the two listing screens also set the
            // bottom navigation tab, and a name that matches none of the branches pushes nothing
            // but still clears the flags below.
            string haltSource = GameSessionManager.Instance.gameSourceScreen;

            if (haltSource == "TournamentListingScreen")
            {
                BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
            }
            else if (haltSource == "FixtureListingScreen")
            {
                BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.MyFixture;
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.fixtureListingScreen);
            }
            else if (haltSource == "TournamentDetailScreen")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
            }
            else if (haltSource == "FreePlayHomeScreen")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
            }
            else if (haltSource == "FreePlayTrackDetails")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freeplayTrackDetails);
            }
            else if (haltSource == "LiveMatchSummary")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewCurrentStandingScreen);
            }

            // Reset bypass flags so user can navigate smoothly afterwards
            GameSessionManager.Instance.returnToSourceScreen = false;
            // Clearing both fields makes the next CheckFlow go through the normal steps instead of
            // repeating this redirect.
            GameSessionManager.Instance.gameSourceScreen = "";
            return;
        }

        Debug.Log("========================================");
        Debug.Log("🚀 STARTUP FLOW CHECK STARTED");
        Debug.Log("========================================");

        Debug.Log("📌 Welcome Done : " +
                  AppSessionManager.IsWelcomeDone());

        Debug.Log("📌 Profile Done : " +
                  AppSessionManager.IsProfileDone());

        Debug.Log("📌 Car Update Needed : " +
          GameSessionManager.Instance.isCarUpdateNeeded);

        Debug.Log("📌 Car Selected : " +
                  AppSessionManager.IsCarSelected());

        Debug.Log("📌 Driver Update Needed : " +
          GameSessionManager.Instance.isDriverUpdateNeeded);

        Debug.Log("📌 Driver Selected : " +
                  AppSessionManager.IsDriverSelected());

        Debug.Log("📌 Onboarding Completed : " +
                  AppSessionManager.IsOnboardingCompleted());

        // ========================================
        // 0️⃣ ADS CHECK (BEFORE WELCOME)
        // ========================================
        if (!adsShownInThisSession)
        {
            var ads = GameData.Instance.AdUrls;

            // A null or empty list leaves adsShownInThisSession false, so the next CheckFlow call
            // checks for ads again. The first non-empty list opens the ads screen and ends this
            // call.
            if (ads != null && ads.Count > 0)
            {
                Debug.Log($"➡️ FLOW: {ads.Count} Media items found. Opening Ads Screen.");

                adsShownInThisSession = true;

                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.adsScreen);
                return;
            }
            else
            {
                Debug.Log("➡️ FLOW: No Ads found in API response yet. Will retry on next check.");
            }
        }

        // ========================================
        // 1️⃣ WELCOME
        // ========================================
        if (!AppSessionManager.IsWelcomeDone())
        {
            Debug.Log("➡️ FLOW : Opening Welcome Screen");

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.welcomeScreen);

            return;
        }

        Debug.Log("✅ Welcome Already Completed");

        // ========================================
        // 2️⃣ PROFILE
        // ========================================
        if (!AppSessionManager.IsProfileDone())
        {
            Debug.Log("➡️ FLOW : Opening Login Screen");

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.loginScreen);

            return;
        }

        Debug.Log("✅ Profile Already Completed");

        // Profile is known to be done from here on, so the shortcut below depends only on
        // isNewUserFlowActive. When that is false, every car and driver step is skipped and the
        // dashboard opens.
        Debug.Log(GameSessionManager.Instance.isNewUserFlowActive ? $"🚀 New User Flow Active - Continuing with onboarding checks." : $"⚡ Old User Detected - Checking for fast path to dashboard.");

        // ========================================
        // 3️⃣ DIRECT DASHBOARD SHORTCUT FOR RETURNING/RELAUNCHED USERS
        //    Reached only when hasn't gone to welcome or login.
        //    Jumps straight to dashboard if they are already registered.
        // ========================================
        if (AppSessionManager.IsProfileDone() && !GameSessionManager.Instance.isNewUserFlowActive)
        {
            Debug.Log("✅ Profile Done (Returning User / Relaunch) - Going directly to Dashboard.");
            Debug.Log("➡️ FLOW : Opening Dashboard Screen");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            return;
        }


        // ========================================
        // 4️⃣ CAR UPDATE CHECK
        // ========================================
        if (GameSessionManager.Instance.isCarUpdateNeeded)
        {
            Debug.Log("🚗 Car Update Required - Marking un-downloaded locally but skipping repeating download screen flow.");
            // An update here only clears the local car-downloaded flag; no screen is pushed, and
            // the flow continues to the car selection check.
            AppSessionManager.SetCarDownloaded(false);
        }
        else
        {
            Debug.Log("✅ Car Update Not Needed");
        }

        // ========================================
        // 4️⃣ CAR SELECTION CHECK
        // ========================================
        if (!AppSessionManager.IsCarSelected())
        {
            Debug.Log("🚗 Car Not Selected");

            Debug.Log("➡️ FLOW : Opening Car Selection Screen");
            // This reads GameData.Instance.playerRegistrationDetailscheck.data, so it must be
            // populated before this point. If is_new_user is 1 the car asset screen opens;
            // otherwise the driver downloading screen opens when a driver update is needed, and
            // the dashboard opens when it is not.
            if(GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carAssetDownloadCompleteScreen);
                return;
            }
            else
            {
                if(GameSessionManager.Instance.isDriverUpdateNeeded)
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
                    return;
                }
                else
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                    return;
                }
            }
        }

        Debug.Log("✅ Car Already Selected");

        // ========================================
        // 5️⃣ DRIVER UPDATE CHECK
        // ========================================
        if (GameSessionManager.Instance.isDriverUpdateNeeded)
        {
            Debug.Log("🧑 Driver Update Required - Marking un-downloaded locally but skipping repeating download screen flow.");
            // As with the car, this only clears the driver-downloaded flag and lets the flow go on
            // to the driver selection check.
            AppSessionManager.SetDriverDownloaded(false);
        }
        else
        {
            Debug.Log("✅ Driver Update Not Needed");
        }

        // ========================================
        // 5️⃣ DRIVER SELECTION CHECK
        // ========================================
        if (!AppSessionManager.IsDriverSelected())
        {
            Debug.Log("🧑 Driver Not Selected");

            Debug.Log("➡️ FLOW : Opening Driver Selection Screen");
            // New users (is_new_user 1) get the driver asset screen; anyone else without a driver
            // goes to the dashboard without onboarding being marked complete.
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverAssetDownloadCompleteScreen);
                return;
            }
            else
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                return;
            }

        }
        Debug.Log("✅ Driver Already Selected");
        // ========================================
        // ✅ ALL COMPLETED
        // ========================================
        Debug.Log("🎉 All Startup Flow Completed");
        // Reached only when both a car and a driver are selected, so onboarding is recorded as
        // complete before the dashboard opens.
        AppSessionManager.SetOnboardingCompleted(true);
        Debug.Log("➡️ FLOW : Opening Dashboard Screen");
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        Debug.Log("========================================");
        Debug.Log("✅ STARTUP FLOW FINISHED");
        Debug.Log("========================================");
    }

    /// <summary>
    /// Called when the player has dismissed a forced-update popup.
    /// If the startup flow was previously deferred because the popup was blocking,
    /// it is resumed from CheckFlow.
    /// </summary>
    public static void ResumeAfterUpdatePopupClosed()
    {
        if (!startupFlowPendingResume)
        {
            return;
        }

        // The flag is cleared before rerunning, so if an update popup is still active CheckFlow
        // sets it again. If no deferral was pending, the method returns above and nothing is
        // pushed.
        startupFlowPendingResume = false;
        CheckFlow();
    }
}
