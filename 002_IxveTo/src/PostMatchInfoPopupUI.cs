/*
 * Shows a solo player's post-match details in a popup. ShowPopup stores the SoloResult and
 * activates popupRoot. LoadPlayerInfo then fills the avatar, total points, best lap and local
 * finish time, and LoadAttempts rebuilds one prefab row per attempt, each given the shared
 * lap_details. Awake wires the three close buttons to HidePopup. While the popup is active, Update
 * logs every UI object under each pointer press, and the other private helpers log screen
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public class PostMatchInfoPopupUI : MonoBehaviour
{
    [Header("Popup")]
    public GameObject popupRoot;

    [Header("Close Buttons")]
    public Button backButton;
    public Button closeIconButton;
    public Button cancelButton;

    [Header("Player Info")]
    public Image playerProfileImage;
    public Sprite defaultProfileSprite;
    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI bestLapText;
    public TextMeshProUGUI finishTimeText;

    [Header("Attempts")]
    public Transform attemptsContentParent; // AttemptsList
    public GameObject attemptsItemPrefab;

    /// <summary>
    /// Set by ShowPopup and read by both loaders, which stop early when it is null.
    /// </summary>
    private GameData.SoloResult currentPlayer;

    private bool contentReparented = false;

    public void ShowPopup(GameData.SoloResult player)
    {Debug.Log("ShowPopup Called");
        currentPlayer = player;

        Debug.Log(
            "Attempt Count : " +
            (currentPlayer.attempt == null ? "NULL" : (object)currentPlayer.attempt.Count)
        );

        if (popupRoot != null)
        {
            popupRoot.SetActive(true);
        }

        LoadPlayerInfo();
        LoadAttempts();
    }

    void Awake()
    {
        Debug.Log("PostMatchInfoPopupUI Awake");

        WireCloseButton(backButton, nameof(backButton));
        WireCloseButton(closeIconButton, nameof(closeIconButton));
        WireCloseButton(cancelButton, nameof(cancelButton));
    }

    void Update()
    {
        if (popupRoot == null || !popupRoot.activeInHierarchy) return;

        // Pointer.current covers mouse, pen and touch. wasPressedThisFrame makes the raycast run
        // once per press, not every frame it is held.
        if (Pointer.current != null && Pointer.current.press.wasPressedThisFrame &&
            EventSystem.current != null)
        {
            var data = new PointerEventData(EventSystem.current)
            {
                position = Pointer.current.position.ReadValue()
            };
            var results = new List<RaycastResult>();
            // RaycastAll sorts hits front to back, so the first logged name is the topmost object
            // under the pointer.
            EventSystem.current.RaycastAll(data, results);
            string hits = results.Count == 0
                ? "none"
                : string.Join(" > ", results.ConvertAll(r => r.gameObject.name));
            Debug.Log("Click raycast hits (front-to-back): " + hits);
        }
    }

    /// <summary>
    /// Wires a close button to HidePopup and logs its screen rect.
    /// Logs and skips buttons that are not assigned.
    /// </summary>
    private void WireCloseButton(Button button, string fieldName)
    {
        if (button == null)
        {
            Debug.Log("WireCloseButton: " + fieldName + " is not assigned");
            return;
        }

        Debug.Log("WireCloseButton: wiring " + fieldName + " -> " + button.gameObject.name);
        // RemoveAllListeners drops only listeners added in code, so an OnClick entry set in the
        // inspector would still run alongside HidePopup.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(HidePopup);

        LogButtonScreenRect(button, fieldName);
    }

    private void LogButtonScreenRect(Button button, string fieldName)
    {
        RectTransform rect = button.GetComponent<RectTransform>();
        if (rect == null) return;

        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so indices 0
        // and 2 are opposite corners.
        rect.GetWorldCorners(corners);
        Canvas canvas = rect.GetComponentInParent<Canvas>();
        // Overlay canvases use a null camera because their world positions are already screen
        // pixels; the other render modes project through the canvas camera.
        Camera cam = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            ? canvas.worldCamera
            : null;
        Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
        Vector2 topRight = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
        Debug.Log(fieldName + " (" + button.gameObject.name + ") screen rect: bottomLeft=" + bottomLeft +
            ", topRight=" + topRight +
            ", activeInHierarchy=" + button.gameObject.activeInHierarchy +
            ", interactable=" + button.interactable +
            ", screenSize=(" + Screen.width + "x" + Screen.height + ")");
    }

    public void HidePopup()
    {
        Debug.Log("HidePopup called");
        popupRoot.SetActive(false);
    }

    private void LoadPlayerInfo()
    {
        if (currentPlayer == null)
            return;

        // Profile Image
        if (playerProfileImage != null)
        {
            // The default sprite is set before any download, so a player with no avatar URL, or no
            // downloader, never keeps the previous player's picture.
            playerProfileImage.sprite = defaultProfileSprite;
            playerProfileImage.enabled = true;

            if (!string.IsNullOrEmpty(currentPlayer.avatar_url) &&
                ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    currentPlayer.avatar_url,
                    playerProfileImage);
            }
        }

        // Total Points
        if (pointsText != null)
        {
            if (currentPlayer.points != null)
            {
                pointsText.text = currentPlayer.points.total_points.ToString();
            }
            else
            {
                pointsText.text = "--";
            }
        }

        // Best Lap
        if (bestLapText != null)
        {
            if (currentPlayer.position != null &&
                !string.IsNullOrEmpty(currentPlayer.position.best_lap))
            {
                bestLapText.text = FormatLapTime(currentPlayer.position.best_lap);
            }
            else
            {
                bestLapText.text = "--";
            }
        }

        // Finish Time
        if (finishTimeText != null)
        {
            if (currentPlayer.position != null &&
                !string.IsNullOrEmpty(currentPlayer.position.finish_time))
            {
                // An unparseable timestamp shows "--" here, not the raw text.
                if (TryConvertUtcToLocal(currentPlayer.position.finish_time, out DateTime localTime))
                {
                    // This gives a two-digit day, abbreviated month and four-digit year, then two
                    // spaces and a 12-hour time with an AM/PM marker named in the current culture.
                    finishTimeText.text = localTime.ToString("dd MMM yyyy  hh:mm tt");
                }
                else
                {
                    finishTimeText.text = "--";
                }
            }
            else
            {
                finishTimeText.text = "--";
            }
        }
    }

    private void LoadAttempts()
    {
        Debug.Log("LoadAttempts Called");

        // Clearing runs before the null checks, so rows from a previous player are removed even
        // when the new one has no attempts.
        ClearAttempts();

        if (currentPlayer == null)
        {
            Debug.LogError("currentPlayer NULL");
            return;
        }

        if (currentPlayer.attempt == null)
        {
            Debug.LogError("Attempt List NULL");
            return;
        }

        Debug.Log("Attempt Count = " + currentPlayer.attempt.Count);

        foreach (var attempt in currentPlayer.attempt)
        {
            Debug.Log("Creating Attempt : " + attempt.count);

            GameObject item = Instantiate(
                attemptsItemPrefab,
                attemptsContentParent
            );

            AttemptItemUI attemptUI = item.GetComponent<AttemptItemUI>();

            // Destroy is deferred to the end of the frame, so this count still includes old rows:
            // with 3 old rows, the first new row logs 4.
            Debug.Log("Child Count : " + attemptsContentParent.childCount);

            // Rows whose prefab lacks AttemptItemUI stay in the list with the prefab's own
            // content.
            if (attemptUI != null)
            {
                attemptUI.SetAttempt(
                    attempt,
                    currentPlayer.lap_details);
            }
        }
    }

    private void ClearAttempts()
    {
        if (attemptsContentParent == null)
            return;

        // Every child of the parent is removed, so it must hold only attempt rows.
        for (int i = attemptsContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(attemptsContentParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Passes "--" as RaceTimeFormatter's second argument.
    /// </summary>
    private string FormatLapTime(string lap)
    {
        return RaceTimeFormatter.ToMmSsFff(lap, "--");
    }

    private bool TryConvertUtcToLocal(string utcDateTime, out DateTime localDateTime)
    {
        // On failure the caller gets false and DateTime.MinValue.
        localDateTime = DateTime.MinValue;

        if (string.IsNullOrEmpty(utcDateTime))
            return false;

        string[] formats =
        {
            "yyyy-MM-ddTHH:mm:ss.fffZ",
            "yyyy-MM-ddTHH:mm:ssZ",
            "MM/dd/yyyy HH:mm:ss",
            "M/d/yyyy HH:mm:ss",
            "dd/MM/yyyy HH:mm:ss",
            "d/M/yyyy HH:mm:ss"
        };

        // AssumeUniversal reads zone-less strings as UTC and AdjustToUniversal keeps the result in
        // UTC, so ToLocalTime shifts it exactly once. MM/dd is tried before dd/MM, so when both
        // leading fields are 12 or less the string is read month first; dd/MM matches only when
        // the first field exceeds 12.
        if (DateTime.TryParseExact(
                utcDateTime,
                formats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out DateTime parsedUtcTime))
        {
            localDateTime = parsedUtcTime.ToLocalTime();
            return true;
        }

        // The fallback uses the current culture. A zone-less result is Unspecified, which
        // ToLocalTime treats as UTC; a result parsed with an offset is already local and stays
        // unchanged.
        if (DateTime.TryParse(utcDateTime, out DateTime parsed))
        {
            localDateTime = parsed.ToLocalTime();
            return true;
        }

        return false;
    }

    private void LogAncestorChain(RectTransform start)
    {
        // Walks from start up to the root and logs each RectTransform's size, screen rectangle,
        // mask presence and active state. This shows which ancestor clips or hides a target.
        for (Transform t = start; t != null; t = t.parent)
        {
            RectTransform rt = t as RectTransform;
            if (rt != null)
            {
                Vector3[] corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                Canvas canvas = rt.GetComponentInParent<Canvas>();
                Camera cam = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                    ? canvas.worldCamera
                    : null;
                Vector2 bl = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
                Vector2 tr = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
                bool hasMask = rt.GetComponent<Mask>() != null || rt.GetComponent<RectMask2D>() != null;
                Debug.Log("  ancestor '" + t.name + "': sizeDelta=" + rt.sizeDelta +
                    ", screenRect=[" + bl + " - " + tr + "], hasMask=" + hasMask +
                    ", active=" + t.gameObject.activeInHierarchy);
            }
        }
    }

    public void OnClickClose()
    {
        HidePopup();
    }
}
