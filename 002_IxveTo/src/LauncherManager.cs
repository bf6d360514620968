using UnityEngine;
using TMPro;
using Photon.Pun;
using UnityEngine.SceneManagement;
using IxveTo;


#if UNITY_EDITOR
using UnityEditor;
#endif


public class LauncherManager : MonoBehaviour
{
    public TMP_InputField userID;
    public TMP_InputField teamID;
    public TMP_InputField matchID;
    public TMP_InputField tournamentID;

    public static LauncherManager Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void AssignUserDetails()
    {

    }
}
