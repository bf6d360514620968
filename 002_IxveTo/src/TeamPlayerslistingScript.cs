/*
 * When the assigned close button is clicked, closes the team player list popup through
 * NavigationDirector. The listener is attached once in Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TeamPlayerslistingScript : MonoBehaviour
{
     

    public GameObject closeBtn;

    void Start()
    {
        if (closeBtn != null)
        {
            closeBtn.GetComponent<Button>().onClick.AddListener(OnCloseClicked);
        }
    }


    private void OnCloseClicked()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.teamPlayerListPopup);
    }
}
