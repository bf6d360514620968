/*
 * Keeps a per-racer best time in PlayerPrefs, with keys built from RacerID, and compares it
 * against Race_Manager.currentTime. Start loads the stored best and records the current time, and
 * Save_BestTime replaces the best only when none exists or the new time is lower.
 */
using IxveTo;
using Photon.Pun;
using UnityEngine;

public class BestCurrent_Time : MonoBehaviourPun
{
    public int RacerID;
    public float bestTime;
    public bool raceStarted;
    public Race_Manager race_Manager;

    private void Start()
    {
        race_Manager = FindAnyObjectByType<Race_Manager>();
        // PlayerPrefs.GetFloat returns 0 for a missing key, so a racer with no saved record starts
        // with bestTime 0.
        bestTime = PlayerPrefs.GetFloat("BestTime_Racer_" + RacerID.ToString());
        PlayerPrefs.SetFloat("CurrentTime_Racer_" + RacerID.ToString(), (race_Manager.currentTime));
    }

    public void Save_BestTime()
    {
        // A stored 0 means no best yet, so the first save always wins. For example, 0 then 83.2
        // stores 83.2; a later 80.1 replaces it, but 85.0 does not.
        if(PlayerPrefs.GetFloat("BestTime_Racer_" + RacerID.ToString()) == 0)
        {
            PlayerPrefs.SetFloat("BestTime_Racer_" + RacerID.ToString(), race_Manager.currentTime);
        }
        else
        {
            if (race_Manager.currentTime < PlayerPrefs.GetFloat("BestTime_Racer_" + RacerID.ToString()))
            {
                PlayerPrefs.SetFloat("BestTime_Racer_" + RacerID.ToString(), race_Manager.currentTime);
            }
        }

        PlayerPrefs.SetFloat("CurrentTime_Racer_" + RacerID.ToString(), (race_Manager.currentTime));
        bestTime = PlayerPrefs.GetFloat("BestTime_Racer_" + RacerID.ToString());
    }
}
