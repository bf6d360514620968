/*
 * Stores onboarding and startup progress flags in PlayerPrefs as the ints 0 or 1 under fixed keys.
 * Each getter reads its key with a default of 0 and returns true only for a stored 1, so a missing
 * key reads as false. Each setter logs, writes and calls PlayerPrefs.Save straight away, so the
 * flag is persisted at once rather than left until the application quits. ResetSession deletes
 * every key except WELCOME_DONE, and PrintAllSessionValues logs the raw ints of all eight.
 */
using UnityEngine;

public static class AppSessionManager
{
    /// <summary>
    /// These strings are the stored key names; changing one makes existing saved values
    /// unreachable, and they then read as false.
    /// </summary>
    const string WELCOME_DONE = "WELCOME_DONE";
    const string PROFILE_DONE = "PROFILE_DONE";
    const string CAR_DOWNLOADED = "CAR_DOWNLOADED";
    const string CAR_SELECTED = "CAR_SELECTED";
    const string DRIVER_DOWNLOADED = "DRIVER_DOWNLOADED";
    const string DRIVER_SELECTED = "DRIVER_SELECTED";
    const string ONBOARDING_COMPLETED = "ONBOARDING_COMPLETED";
    const string ADS_SHOWN = "ADS_SHOWN";

    public static bool IsWelcomeDone()
    {
        // Any stored value other than 1, such as 2, reads as false.
        bool value = PlayerPrefs.GetInt(WELCOME_DONE, 0) == 1;
        Debug.Log($"📌 [SESSION] IsWelcomeDone : {value}");
        return value;
    }

    public static void SetWelcomeDone(bool value)
    {
        Debug.Log($"💾 [SESSION] SetWelcomeDone : {value}");
        PlayerPrefs.SetInt(WELCOME_DONE, value ? 1 : 0);
        // Saving after every set costs a disk write per call but keeps the flag even if the app is
        // killed before a normal quit.
        PlayerPrefs.Save();
    }

    public static bool IsProfileDone()
    {
        bool value = PlayerPrefs.GetInt(PROFILE_DONE, 0) == 1;
        Debug.Log($"📌 [SESSION] IsProfileDone : {value}");
        return value;
    }

    public static void SetProfileDone(bool value)
    {
        Debug.Log($"💾 [SESSION] SetProfileDone : {value}");
        PlayerPrefs.SetInt(PROFILE_DONE, value ? 1 : 0);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// CAR_DOWNLOADED and DRIVER_DOWNLOADED are written here, cleared by ResetSession and printed,
    /// but this class offers no bool getter for them.
    /// </summary>
    public static void SetCarDownloaded(bool value)
    {
        Debug.Log($"💾 [SESSION] SetCarDownloaded : {value}");
        PlayerPrefs.SetInt(CAR_DOWNLOADED, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool IsCarSelected()
    {
        bool value = PlayerPrefs.GetInt(CAR_SELECTED, 0) == 1;
        Debug.Log($"📌 [SESSION] IsCarSelected : {value}");
        return value;
    }

    public static void SetCarSelected(bool value)
    {
        Debug.Log($"💾 [SESSION] SetCarSelected : {value}");
        PlayerPrefs.SetInt(CAR_SELECTED, value ? 1 : 0);
        PlayerPrefs.Save();
    }
    public static void SetDriverDownloaded(bool value)
    {
        Debug.Log($"💾 [SESSION] SetDriverDownloaded : {value}");
        PlayerPrefs.SetInt(DRIVER_DOWNLOADED, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool IsDriverSelected()
    {
        bool value = PlayerPrefs.GetInt(DRIVER_SELECTED, 0) == 1;
        Debug.Log($"📌 [SESSION] IsDriverSelected : {value}");
        return value;
    }

    public static void SetDriverSelected(bool value)
    {
        Debug.Log($"💾 [SESSION] SetDriverSelected : {value}");
        PlayerPrefs.SetInt(DRIVER_SELECTED, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Each getter logs on every read, so checks made every frame would flood the console.
    /// </summary>
    public static bool IsOnboardingCompleted()
    {
        bool value = PlayerPrefs.GetInt(ONBOARDING_COMPLETED, 0) == 1;
        Debug.Log($"📌 [SESSION] IsOnboardingCompleted : {value}");
        return value;
    }

    public static void SetOnboardingCompleted(bool value)
    {
        Debug.Log($"💾 [SESSION] SetOnboardingCompleted : {value}");
        PlayerPrefs.SetInt(ONBOARDING_COMPLETED, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool IsAdsShown()
    {
        bool value = PlayerPrefs.GetInt(ADS_SHOWN, 0) == 1;
        Debug.Log($"📌 [SESSION] IsAdsShown : {value}");
        return value;
    }

    public static void SetAdsShown(bool value)
    {
        Debug.Log($"💾 [SESSION] SetAdsShown : {value}");
        PlayerPrefs.SetInt(ADS_SHOWN, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// WELCOME_DONE is left in place, so after a reset IsWelcomeDone still returns its old value
    /// while every other getter returns false.
    /// </summary>
    public static void ResetSession()
    {
        Debug.Log("🗑️ [SESSION] ResetSession Started");

        Debug.Log("🗑️ Removing PROFILE_DONE");
        PlayerPrefs.DeleteKey(PROFILE_DONE);

        Debug.Log("🗑️ Removing CAR_DOWNLOADED");
        PlayerPrefs.DeleteKey(CAR_DOWNLOADED);

        Debug.Log("🗑️ Removing CAR_SELECTED");
        PlayerPrefs.DeleteKey(CAR_SELECTED);

        Debug.Log("🗑️ Removing DRIVER_DOWNLOADED");
        PlayerPrefs.DeleteKey(DRIVER_DOWNLOADED);

        Debug.Log("🗑️ Removing DRIVER_SELECTED");
        PlayerPrefs.DeleteKey(DRIVER_SELECTED);

        Debug.Log("🗑️ Removing ONBOARDING_COMPLETED");
        PlayerPrefs.DeleteKey(ONBOARDING_COMPLETED);

        Debug.Log("🗑️ Removing ADS_SHOWN");
        PlayerPrefs.DeleteKey(ADS_SHOWN);

        // One Save after all deletions persists them together.
        PlayerPrefs.Save();

        Debug.Log("✅ [SESSION] ResetSession Completed");
    }

    public static void PrintAllSessionValues()
    {
        Debug.Log("========================================");
        Debug.Log("📊 SESSION VALUES");
        Debug.Log("========================================");

        // GetInt with default 0 prints 0 both for a deleted key and for a flag set to false, so
        // the two cannot be told apart here.
        Debug.Log($"WELCOME_DONE : {PlayerPrefs.GetInt(WELCOME_DONE, 0)}");
        Debug.Log($"PROFILE_DONE : {PlayerPrefs.GetInt(PROFILE_DONE, 0)}");
        Debug.Log($"CAR_DOWNLOADED : {PlayerPrefs.GetInt(CAR_DOWNLOADED, 0)}");
        Debug.Log($"CAR_SELECTED : {PlayerPrefs.GetInt(CAR_SELECTED, 0)}");
        Debug.Log($"DRIVER_DOWNLOADED : {PlayerPrefs.GetInt(DRIVER_DOWNLOADED, 0)}");
        Debug.Log($"DRIVER_SELECTED : {PlayerPrefs.GetInt(DRIVER_SELECTED, 0)}");
        Debug.Log($"ONBOARDING_COMPLETED : {PlayerPrefs.GetInt(ONBOARDING_COMPLETED, 0)}");
        Debug.Log($"ADS_SHOWN : {PlayerPrefs.GetInt(ADS_SHOWN, 0)}");

        Debug.Log("========================================");
    }
}
