/*
 * Shows a tournament's name on a list row and turns a button press into a callback carrying that
 * row's id, name and mode, which SetupItem stores for the click handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CustomTournamentItemUI : MonoBehaviour
{
    [Header("UI Fields")]
    public TextMeshProUGUI tournamentNameText;
    public Button itemButton;

    private string tournamentId;
    private string tournamentName;
    private string tournamentMode;

    /// <summary>
    /// Initializes display view and wires passes up click pipeline.
    /// </summary>
    public void SetupItem(string id, string name, string mode, Action<string, string, string> onClickCallback)
    {
        tournamentId = id;
        tournamentName = name;
        tournamentMode = mode;

        if (tournamentNameText != null)
        {
            tournamentNameText.text = name;
        }

        if (itemButton != null)
        {
            // Clearing first keeps a reused row from firing older callbacks too.
            itemButton.onClick.RemoveAllListeners();
            itemButton.onClick.AddListener(() => 
            {
                ScrollRect parentScroll = GetComponentInParent<ScrollRect>();
                // Speed is compared by magnitude, so -80 or 80 drops the click; without a
                // ScrollRect ancestor every click passes.
                if (parentScroll != null && Mathf.Abs(parentScroll.velocity.y) > 50f)
                {
                    return;
                }

                Debug.Log($"[CustomItem] Clicked item row entry -> Name: {tournamentName} | ID: {tournamentId}");
                onClickCallback?.Invoke(tournamentId, tournamentName, tournamentMode);
            });
        }
    }
}
