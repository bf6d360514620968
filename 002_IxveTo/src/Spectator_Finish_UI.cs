/*
 * Shows per-player race results to a spectator and handles leaving afterward. CreateSummaryUI
 * clears the content parent and instantiates one FinalSummaryCardUI per combined result. An
 * instance that lacks the component is skipped rather than ending the loop. Exiting runs the same
 * coroutine chain as the winner screen: cleanup, a three-second real-time wait, and leaving the
 * Photon room in Compete mode, then either quitting through CommunicationManager or loading the
 * main menu.
 */
using System.Collections;
using System.Collections.Generic;
using IxveTo;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Spectator_Finish_UI : MonoBehaviour
{
    public static Spectator_Finish_UI Instance;
    public Transform summaryContentParent;
    public GameObject summaryPrefab;
    void Awake()
    {
        Instance = this;
    }

    public void CreateSummaryUI(List<Race_Manager.CombinedUserResult> dataList)
    {
        Debug.Log("CreateSummaryUI : " + dataList.Count);

        foreach (Transform child in summaryContentParent)
            Destroy(child.gameObject); // Clear previous entries

        foreach (var data in dataList)
        {
            Debug.Log("dataList");

            // Cards are added in list order, so the order of the list is the display order; an
            // instance with no FinalSummaryCardUI stays as an empty object.
            var entry = Instantiate(summaryPrefab, summaryContentParent).GetComponent<FinalSummaryCardUI>();
            if (entry != null)
            {
                Debug.Log("ui came here");
                entry.SetData(data);
            }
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
        yield return new WaitForSecondsRealtime(3.0f);
        // Only Compete mode leaves the Photon room, and the grace-disconnect flag is raised before
        // LeaveRoom is called, so it is already set when the leave begins.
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
        // The unloading panel is shown only for non-spectators when a Race_Manager is in the
        // scene. GameSessionManager's purge is preferred, and BundlePrefabPool is cleared only
        // when no session manager exists. Unused assets are then unloaded before a forced garbage
        // collection.
        Race_Manager raceManager = FindFirstObjectByType<Race_Manager>();
        if (!GameSessionManager.Instance.isSpectator && raceManager != null && raceManager.unloadingPanel != null)
        {
            raceManager.unloadingPanel.SetActive(true);
        }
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
