/*
 * Each time the popup is enabled, binds its play button to MainUtility_Script's quick-play
 * time-trial handler; the other callbacks only log or do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayPopupUI : MonoBehaviour
{
    public Button playButton;

    void OnEnable()
    {
        // Clearing first stops repeated enables from stacking duplicate handlers.
        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(MainUtility_Script.Instance.QuickPlayTimeTrialButtonClicked);
    }
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }
    private void OnDestroy()
    {
        Debug.Log("on destroy");
    }
    private void OnDisable()
    {
        Debug.Log("on disable");
    }
}
