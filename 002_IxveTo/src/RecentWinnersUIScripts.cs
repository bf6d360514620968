/*
 * Fills a recent-winners list under contentParent from a list of winner records. Each time the
 * screen is enabled it clears the previous cards, shows the loader, stores itself on the
 * RecentWinnerAPI singleton and starts a request. LoadLatestWinners is the public entry point that
 * turns records into cards. A team winner gets a group container holding one team card per member,
 * and an individual winner gets a single player card. Each card's profile button opens either the
 * local user's profile or another player's profile through GameSessionManager and
 * NavigationDirector.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecentWinnersUIScripts : MonoBehaviour
{
    [Header("Parent")]
    public Transform contentParent;

    [Header("Prefabs")]
    public GameObject recentWinnerCardForPlayerPrefab;
    public GameObject recentWinnerCardForTeamPrefab;
    public GameObject recentWinnerGroupPrefab;

    [Header("Medals")]
    public Sprite goldMedal;
    public Sprite silverMedal;
    public Sprite bronzeMedal;

    [Header("No Data")]
    public GameObject noDataObj;

    [Header("Loading")]
    public GameObject loaderObj;

    public TMP_FontAsset notoSansFont;

    /// <summary>
    /// Runs every time the screen is shown, so each opening starts from empty content and a fresh
    /// request.
    /// </summary>
    private void OnEnable()
    {
        // Adds the font to TextMeshPro's shared font registry before any card text is built with
        // it.
        if (notoSansFont != null)
            MaterialReferenceManager.AddFontAsset(notoSansFont);

        noDataObj.SetActive(false);
        loaderObj.SetActive(true);

        // Walks children from the last index down; Destroy takes effect at the end of the frame,
        // so the old cards are gone before the new ones render.
        for (int i = contentParent.childCount - 1; i >= 0; i--)
            Destroy(contentParent.GetChild(i).gameObject);

        if (RecentWinnerAPI.Instance != null)
        {
            // The screen is stored on the API singleton before the request starts.
            RecentWinnerAPI.Instance.recentWinnersUIScript = this;
            RecentWinnerAPI.Instance.APIForGetLatestWinners();
        }
        else
        {
            // Without the API singleton nothing can load, so the loader is swapped for the no-data
            // placeholder.
            loaderObj.SetActive(false);
            Debug.LogError("RecentWinnerAPI.Instance is null");
            noDataObj.SetActive(true);
        }
    }

    public void LoadLatestWinners(List<GameData.WinnerData> winnersList)
    {
        // A null or empty list leaves the content as OnEnable cleared it and shows the
        // placeholder.
        if (winnersList == null || winnersList.Count == 0)
        {
            loaderObj.SetActive(false);
            noDataObj.SetActive(true);
            return;
        }

        noDataObj.SetActive(false);

        foreach (var winner in winnersList)
        {
            // Entries with no user data produce neither a group nor a card.
            if (winner.user_data == null || winner.user_data.Count == 0)
                continue;

            bool isTeam = winner.is_team;

            // For teams: wrap each team in a group container
            Transform playerParent = contentParent;
            if (isTeam)
            {
                // The group prefab must carry RecentTeamGroupUI, and member cards go into its
                // playersParent instead of contentParent.
                GameObject groupGO = Instantiate(recentWinnerGroupPrefab, contentParent);
                playerParent = groupGO.GetComponent<RecentTeamGroupUI>().playersParent;
            }

            GameObject cardPrefab = isTeam ? recentWinnerCardForTeamPrefab : recentWinnerCardForPlayerPrefab;
            // An individual winner renders only user_data[0], while a team renders every member.
            // For example, a team with 3 members gives one group holding 3 team cards that share
            // the team's title, prize and tournament.
            int loopCount = isTeam ? winner.user_data.Count : 1;

            for (int i = 0; i < loopCount; i++)
            {
                var userData = winner.user_data[i];
                GameObject card = Instantiate(cardPrefab, playerParent);
                // Both card prefabs must carry RecentWinnerItemUI.
                RecentWinnerItemUI ui = card.GetComponent<RecentWinnerItemUI>();

                // Description at top
                if (ui.descriptionText != null)
                {
                    if (notoSansFont != null)
                    {
                        ui.descriptionText.font = notoSansFont;
                        ui.descriptionText.fontSharedMaterial = notoSansFont.material;
                    }
                    else
                    {
                        Debug.LogError("NotificationItemUI: notoSansFont is not assigned in the Inspector.");
                    }

                    ui.descriptionText.text = string.IsNullOrEmpty(winner.description) ? "--" : winner.description;
                   // Regenerates the text mesh now, using the font and text just assigned.
                   ui.descriptionText.ForceMeshUpdate();
                }

                // Title - position number mapped to label
                if (int.TryParse(winner.title, out int posNum))
                {
                    // The title is read as a position number. For example, "2" shows "Runner Up",
                    // and "5" shows "Position : 5".
                    switch (posNum)
                    {
                        case 1: ui.titleText.text = "Winner"; break;
                        case 2: ui.titleText.text = "Runner Up"; break;
                        case 3: ui.titleText.text = "2nd Runner Up"; break;
                        default: ui.titleText.text = "Position : " + posNum; break;
                    }
                }
                else
                {
                    // A title that is not numeric is shown as given. TryParse then leaves posNum
                    // at 0, which hides the medal below.
                    ui.titleText.text = winner.title;
                }

                // Tournament Name
                ui.tournamentNameText.text = "Tournament Name : <color=#F38807>" + (string.IsNullOrEmpty(winner.tournament_name) ? "-" : winner.tournament_name) + "</color>";

                // Prize
                string prizeDisplay = string.IsNullOrEmpty(winner.prize) ? "-" : winner.prize;

                if (notoSansFont != null)
                {
                    ui.prizeText.font = notoSansFont;
                    ui.prizeText.fontSharedMaterial = notoSansFont.material;
                }
                else
                {
                    Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
                }

                ui.prizeText.text = "Prize : <color=#F38807>" + prizeDisplay + "</color>";

                // Team Name - active only for team cards
                if (ui.teamNameText != null)
                {
                    if (isTeam)
                    {
                        ui.teamNameText.gameObject.SetActive(true);
                        ui.teamNameText.text = "Team Name : <color=#F38807>" + winner.team_name + "</color>";
                    }
                    else
                    {
                        ui.teamNameText.gameObject.SetActive(false);
                    }
                }

                // Player name from user_data[i]
                ui.playerNameText.text = "Player Name : <color=#F38807>" + (string.IsNullOrEmpty(userData.player_name) ? "-" : userData.player_name) + "</color>";

                // Medal logic
                if (ui.medalImage != null)
                {
                    // Only positions 1 to 3 get a medal sprite, and every other value, including 0
                    // from a text title, hides the medal.
                    if (posNum >= 1 && posNum <= 3)
                    {
                        ui.medalImage.gameObject.SetActive(true);
                        switch (posNum)
                        {
                            case 1: ui.medalImage.sprite = goldMedal; break;
                            case 2: ui.medalImage.sprite = silverMedal; break;
                            case 3: ui.medalImage.sprite = bronzeMedal; break;
                        }
                    }
                    else
                    {
                        ui.medalImage.gameObject.SetActive(false);
                    }
                }

                // Avatar
                if (!string.IsNullOrEmpty(userData.avatar_url))
                {
                    // The avatar is requested through ImageDownloader into profileImage; with no
                    // URL, the prefab's image stays.
                    ImageDownloader.Instance.DownloadImage(userData.avatar_url, ui.profileImage);
                }

                // Profile Btn
                if (ui.profileButton != null)
                {
                    // Clears script-added listeners before binding, so the button calls only this
                    // card's handler. The lambda captures this iteration's isTeam, winner and
                    // userData.
                    ui.profileButton.onClick.RemoveAllListeners();
                    ui.profileButton.onClick.AddListener(() => OnWinnerProfileClicked(isTeam, winner, userData));
                }
            }
        }
        // Forces a canvas update and an immediate layout rebuild of contentParent, so the content
        // takes the new cards' size in this frame before the loader hides. The second update
        // applies the rebuilt layout.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentParent.GetComponent<RectTransform>());
        Canvas.ForceUpdateCanvases();
        loaderObj.SetActive(false);
    }

    /// <summary>
    /// Compares the card's user_id with the session's userID to choose between the own profile and
    /// another player's profile.
    /// </summary>
    private void OnWinnerProfileClicked(bool isTeamWinner, GameData.WinnerData winner, GameData.RecenetWinnerUserData userData)
    {
        Debug.Log("Player Profile Clicked : " + userData.player_name);
        if (userData.user_id == GameSessionManager.Instance.userID)
        {
            Debug.Log("My Profile Clicked");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            return;
        }
        else
        {
            Debug.Log("Other Player Selected : " + userData.user_id);
            // The id is stored in the session before the screen is pushed.
            GameSessionManager.Instance.otherPlayerProfileId = userData.user_id;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
        }
    }

    public void OnClickBackButton()
    {
        // A missing navigation singleton makes the back button do nothing instead of throwing.
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    private void AdjustTournamentName(RecentWinnerItemUI ui, GameObject card)
    {
        ui.tournamentNameText.ForceMeshUpdate();

        RectTransform tournRT = ui.tournamentNameText.rectTransform;
        RectTransform playerRT = ui.playerNameText.rectTransform;
        RectTransform prizeRT = ui.prizeText.rectTransform;
        RectTransform textContainerRT = ui.tournamentNameText.transform.parent.GetComponent<RectTransform>();
        RectTransform cardRT = card.GetComponent<RectTransform>();

        float baseHeight = 450f;
        if (card.name.Contains("Player")) baseHeight = 430f;
        else if (card.name.Contains("Team")) baseHeight = 480f;

        float preferredHeight = ui.tournamentNameText.preferredHeight;

        if (preferredHeight <= 60f)
            return;

        float extra = preferredHeight - 60f;

        tournRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60f + extra);
        playerRT.anchoredPosition = new Vector2(playerRT.anchoredPosition.x, -120f - extra);
        prizeRT.anchoredPosition = new Vector2(prizeRT.anchoredPosition.x, -180f - extra);
        textContainerRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 278f + extra);
        cardRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, baseHeight + extra);
    }
}
