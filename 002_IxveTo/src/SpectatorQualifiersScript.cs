/*
 * Shows spectator qualifier results as one card per entry and handles leaving the screen. Awake
 * stores the latest instance in a static field. Exit runs as nested coroutines: memory cleanup,
 * then a three-second real-time wait, then leaving the Photon room in Compete mode. Finally it
 * either quits through CommunicationManager or flags the session and loads MainMenuScene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

public class SpectatorQualifiersScript : MonoBehaviour
{

	public static SpectatorQualifiersScript Instance;
    public GameObject cardPrefab;
    public Transform contentParent;

    void Awake()
    {
        Instance = this;
    }

    public void PopulateUI(GameData.SpectatorMatchSummaryResponse response)
    {
        // Clear previous cards if any
        foreach (Transform child in contentParent)
        {
            // Destroy takes effect at the end of the frame, so the old cards are still children
            // while the new ones are added after them.
            Destroy(child.gameObject);
        }


        Debug.Log("Qualifier Count: " + response.data.qualifiers.Count);

        string type = response.data.format_type;

        foreach (var result in response.data.qualifiers)
        {
            GameObject cardObj = Instantiate(cardPrefab, contentParent);
            SpectatorResultSummaryCardUI card = cardObj.GetComponent<SpectatorResultSummaryCardUI>();
            if (card == null)
            {
                Debug.Log("? SpectatorResultSummaryCardUI missing on prefab!");
                // If the prefab lacks SpectatorResultSummaryCardUI, population stops at the first
                // instance and that card stays unfilled.
                return;
            }
            card.SetData(result, type);
        }
    }

    public void ExitButtonClicked()
    {
		SoundManager.Instance.PlayClick();
        Debug.Log("Exit Button Clicked");
        StartCoroutine(ExitSequence());
    }

    private IEnumerator ExitSequence()
    {
        Debug.Log("ExitSequence");

        yield return StartCoroutine(GracefulCleanupAndQuit());
    }

    private IEnumerator GracefulCleanupAndQuit()
    {
        Debug.Log("GracefulCleanupAndQuit");
        

        // Safely Destroy All Scene Objects
        yield return StartCoroutine(FullMemoryCleanup());

        // Buffer to allow Photon socket closure packets to transmit to server
        yield return new WaitForSecondsRealtime(3f);


        if (GameSessionManager.Instance.currentGameMode == GameMode.Compete){

            Debug.Log("[QUIT] Success! Leaving Room.");

            // Set before LeaveRoom so the flag is already true while the leave is processed.
            GameSessionManager.Instance.isGraceDisconnect = true;

            Photon.Pun.PhotonNetwork.LeaveRoom();
        }

        Debug.Log("[QUIT] Success! Leaving Room.");


        if (CommunicationManager.Instance.isCommunicate)
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
        else
        {


            // Set before LoadScene so the flag is in place when MainMenuScene starts.
            GameSessionManager.Instance.returnToSourceScreen = true;
            SceneManager.LoadScene("MainMenuScene");

        }
    }

    public IEnumerator FullMemoryCleanup()
    {

        var raceManager = FindFirstObjectByType<IxveTo.Race_Manager>();
        // Only non-spectators see the unloading panel, and only when a Race_Manager with an
        // assigned panel is in the scene.
        if (!GameSessionManager.Instance.isSpectator && raceManager != null && raceManager.unloadingPanel != null)
        {
            raceManager.unloadingPanel.SetActive(true);
        }

        // This wait uses real time, as does the 3-second wait after cleanup, so both still end
        // when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(0.2f);

		// The session manager's purge is preferred; the prefab pool is cleared directly only when
		// no session manager exists.
		if (GameSessionManager.Instance != null)
			GameSessionManager.Instance.RequestRaceMemoryPurgeAfterLeave();
		else if (BundlePrefabPool.Instance != null)
			BundlePrefabPool.Instance.ClearPool();

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Debug.Log("? Cleanup complete and errors should be gone.");
    }
}
