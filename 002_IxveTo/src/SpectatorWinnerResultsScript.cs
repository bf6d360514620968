/*
 * Lists the final spectator results and handles leaving the race afterward. WinnerPopulateUI
 * clears the content parent, then instantiates one winner card per qualifier entry and passes each
 * card the response's format type. The exit button starts a chain of coroutines: memory cleanup, a
 * three-second real-time wait, and leaving the Photon room in Compete mode. The chain ends by
 * either quitting through CommunicationManager or loading the main menu scene.
 */
using System.Collections;
using IxveTo;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;


public class SpectatorWinnerResultsScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static SpectatorWinnerResultsScript Instance;
    public Transform summaryContentParent;
    public GameObject summaryPrefab;

    private void Awake()
    {
        Instance = this;
    }


    public void WinnerPopulateUI(GameData.SpectatorMatchSummaryResponse response)
    {
        // Destroy takes effect at the end of the frame, so the old children still exist while the
        // new cards are being added.
        foreach (Transform child in summaryContentParent)
        {
            Destroy(child.gameObject);
        }

        Debug.Log("Qualifier Count: " + response.data.qualifiers.Count);

        string formatType = response.data.format_type;
        var matchData = response.data.is_final;
    
        foreach (var data in response.data.qualifiers)
        {
            var entry = Instantiate(summaryPrefab, summaryContentParent)
                .GetComponent<SpectatorWinnerResultSummaryCardUI>();
            // A prefab without the card component stops the loop at the first entry, leaving one
            // bare instantiated object and no filled cards.
            if (entry == null)
            {
                Debug.Log("? SpectatorWinnerResultSummaryCardUI missing on prefab!");
                return;
            }

            entry.SetWinnerData(data, formatType);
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
        yield return StartCoroutine(FullMemoryCleanup());
        // WaitForSecondsRealtime ignores Time.timeScale, so this pause lasts three real seconds
        // even if the game is paused or slowed.
        yield return new WaitForSecondsRealtime(3.0f);
        if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
        {
            Debug.Log("[QUIT] Success! Leaving Room.");
           GameSessionManager.Instance.isGraceDisconnect = true;
            PhotonNetwork.LeaveRoom();
        }
        Debug.Log("[QUIT] Success! Leaving Room.");

        if (CommunicationManager.Instance.isCommunicate)
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
        else
        {
            GameSessionManager.Instance.returnToSourceScreen = true;
            SceneManager.LoadScene("MainMenuScene");
        }
    }

    public IEnumerator FullMemoryCleanup()
    {
        Race_Manager raceManager = FindFirstObjectByType<Race_Manager>();
        if (!GameSessionManager.Instance.isSpectator && raceManager != null && raceManager.unloadingPanel != null)
        {
            raceManager.unloadingPanel.SetActive(true);
        }
        // The short real-time wait lets at least one frame pass after the unloading panel is
        // activated, before the purge starts.
        yield return new WaitForSecondsRealtime(0.2f);
        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.RequestRaceMemoryPurgeAfterLeave();
        }
        else if (BundlePrefabPool.Instance != null)
        {
            BundlePrefabPool.Instance.ClearPool();
        }

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Debug.Log("? Cleanup complete and errors should be gone.");
    }
}
