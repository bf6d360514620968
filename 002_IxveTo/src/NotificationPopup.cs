/*
 * Shows a simple foreground notification panel with a title, a body and two buttons, each of which
 * hides it. The first instance is stored in Instance for other scripts, and the panel starts
 * hidden. When a FirebaseNotificationManager exists, FlushPendingForegroundNotification is called
 * on it. Show accepts the payload data but displays only the title and body.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationPopup : MonoBehaviour
{
    public static NotificationPopup Instance;

    [SerializeField] private GameObject panel;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button openButton;
    [SerializeField] private Button closeButton;
    public TMP_FontAsset notoSansFont;

    private IDictionary<string, string> pendingDesktopData;

    void Awake()  // Instance assignment stays in Awake (needed by other scripts)
    {
        Debug.Log("NotificationPopup Awake");

        Debug.Log("panel = " + panel);
        Debug.Log("titleText = " + titleText);
        Debug.Log("messageText = " + messageText);
        Debug.Log("openButton = " + openButton);
        Debug.Log("closeButton = " + closeButton);

        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        panel.SetActive(false);

        openButton.onClick.AddListener(OnOpenClicked);
        closeButton.onClick.AddListener(Hide);

        if (FirebaseNotificationManager.Instance != null)
        {
            FirebaseNotificationManager.Instance.FlushPendingForegroundNotification();
        }
    }

    void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        panel.SetActive(false);

        openButton.onClick.AddListener(OnOpenClicked);
        closeButton.onClick.AddListener(Hide);

        if (FirebaseNotificationManager.Instance != null)
        {
            FirebaseNotificationManager.Instance.FlushPendingForegroundNotification();
        }
    }

    public void Show(string title, string body, IDictionary<string, string> data)
    {
        Debug.Log("SHOW METHOD CALLED (desktop)");
        ShowInternal(title, body);
    }

    void ShowInternal(string title, string body)
    {
        titleText.text = title;

        // The font and its shared material are assigned together so the text renders with the
        // material that matches the font atlas. If no font is assigned, the current font is kept
        // and an error is logged.
        if (notoSansFont != null)
        {
            titleText.font = notoSansFont;   // TMP uses 'font' property
            titleText.fontSharedMaterial = notoSansFont.material; // assign its material

            messageText.font = notoSansFont;
            messageText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("NotificationItemUI: notoSansFont is not assigned in the Inspector.");
        }
        titleText.text = title;
        // ForceMeshUpdate rebuilds the text mesh immediately, before the panel becomes visible,
        // rather than waiting for the next TMP update.
        titleText.ForceMeshUpdate();
        messageText.text = body;
        messageText.ForceMeshUpdate();
        panel.SetActive(true); // <-- FORCE SHOW
    }

    void OnOpenClicked()
    {
        Hide();
    }

    void Hide()
    {
        panel.SetActive(false);
    }
}
