/*
 * Shows the local player's chosen car and driver in the preview UI, and leaves for the
 * customization scene. LoadParticipantCar stops any earlier load, clears the shown sprites and
 * unloads unused assets. It then finds the participant whose player_id matches the session user
 * ID, sets the car name and asks ImageDownloader for both images. The activeLoadCoroutine field
 * lets ClickhereBtn and OnDestroy stop a running load. Instance holds the most recently awakened
 * copy and is cleared only if it still points to this one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System;
using Unity.Mathematics;
using Photon.Pun;
using static CarPreviewManager;
using static GameData;
using Newtonsoft.Json;
using Best.HTTP;

public class CarPreviewManager : MonoBehaviour
{
    public static CarPreviewManager Instance;

    [Header("UI Display Components")]
    [SerializeField] public Image carImageDisplay;        // UI Image to show the Car Image
    [SerializeField] public Image driverImageDisplay;      // UI Image to show the Driver Image
    [SerializeField] public TextMeshProUGUI carModelName;
    public GameObject loader;
    public bool isGameStarting = false;

    // Reference to currently running coroutine so we can stop it if needed
    private Coroutine activeLoadCoroutine;
    void Awake()
    {
        // There is no duplicate check, so each Awake overwrites Instance and the last manager to
        // wake is the one others reach.
        Instance = this;
    }

    // ----------------------------------------------------
    // 1. THE MAIN ENTRY POINT
    // ----------------------------------------------------
    public IEnumerator LoadParticipantCar()
    {
        if (loader != null) loader.SetActive(true);

        // Stopping the earlier load first keeps two loads from writing to the same Image
        // components and loader.
        if (activeLoadCoroutine != null) StopCoroutine(activeLoadCoroutine);
        yield return StartCoroutine(CleanUpMemory());
        activeLoadCoroutine = StartCoroutine(LoadParticipantImagesInternal());
        // Yielding on the stored coroutine lets a caller wait on LoadParticipantCar until the
        // loader is hidden again.
        yield return activeLoadCoroutine;
    }

    // ----------------------------------------------------
    // 2. INTERNAL IMAGE LOADING 
    // ----------------------------------------------------
    private IEnumerator LoadParticipantImagesInternal()
    {
        if (GameData.Instance?.getParticipantDetails?.data?.participants == null)
        {
            Debug.LogError("❌ [CarPreviewManager] GameData or Participants list is null!");
            if (loader != null) loader.SetActive(false);
            yield break;
        }

        List<ParticipantData> participants = GameData.Instance.getParticipantDetails.data.participants;
        string myUserId = GameSessionManager.Instance.userID;
        // Find returns the first entry whose player_id matches, or null when none does, which the
        // next check handles.
        ParticipantData myData = participants.Find(p => p.player_id == myUserId);

        if (myData == null)
        {
            Debug.LogError($"❌ [CarPreviewManager] Could not find participant for ID: {myUserId}");
            if (loader != null) loader.SetActive(false);
            yield break;
        }

        if (carModelName != null)
        {
            carModelName.text = myData.selected_car.car_name;
        }

        if (ImageDownloader.Instance != null)
        {
            Debug.Log("📥 Downloading Car and Driver Images...");
            ImageDownloader.Instance.DownloadImage(myData.selected_car.thumbnail, carImageDisplay, null);
            ImageDownloader.Instance.DownloadImage(myData.driver.preview_image, driverImageDisplay, null);
        }
        else
        {
            Debug.LogError("❌ [CarPreviewManager] ImageDownloader.Instance is missing!");
        }

        // The loader stays up for a fixed half second after the two download calls before it is
        // hidden.
        yield return new WaitForSeconds(0.5f);

        if (loader != null) loader.SetActive(false);
    }
    public IEnumerator CleanUpMemory()
    {
        // The sprite references are cleared first, because UnloadUnusedAssets only frees assets
        // that nothing still references.
        if (carImageDisplay != null) carImageDisplay.sprite = null;
        if (driverImageDisplay != null) driverImageDisplay.sprite = null;
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();
    }
    public void ClickhereBtn()
    {
        isGameStarting = false;
        GameSessionManager.Instance.fromUnityScreen = "Car Preview Screen";
        GameData.Instance.toMyCarScreen = "FromLobbyScene";

        // Stopping the pending load keeps it from writing to the images or hiding the loader while
        // cleanup and the scene change run.
        if (activeLoadCoroutine != null) StopCoroutine(activeLoadCoroutine);

        StartCoroutine(ExecuteCleanupAndThenLoad("CarCustomization"));
    }

    // Waits for the memory cleanup to finish before changing scenes
    private IEnumerator ExecuteCleanupAndThenLoad(string sceneName)
    {
        // 1. Turn on the loader so the user sees visual feedback while the game processes the cleanup
        if (loader != null) loader.SetActive(true);

        // 2. Wait for the memory cleanup to finish
        yield return StartCoroutine(CleanUpMemory());

        // 3. Now load the scene
        SceneManager.LoadScene(sceneName);
    }
    public void SetGameStarting()
	{
        isGameStarting = true;
    }

    void OnDestroy()
    {
        // Clean up coroutine reference
        if (activeLoadCoroutine != null)
        {
            StopCoroutine(activeLoadCoroutine);
        }
        // Instance is cleared only if it still points here, so a newer manager's registration is
        // left in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
