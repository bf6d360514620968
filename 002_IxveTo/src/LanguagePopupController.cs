/*
 * Rebuilds a scroll list of language rows from a fixed array each time the object is enabled, and
 * tracks one selected row whose name is written into a label. Each row receives the controller
 * through Setup. The row whose name matches the label's current text is preselected, and the first
 * row is used when none matches.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LanguagePopupController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several controllers exist, the one that awakened last is held here.
    /// </summary>
    public static LanguagePopupController Instance;

    [Header("Popup")]
    public Transform contentParent;
    public GameObject languagePrefab;

    [Header("Selected Language Text")]
    public TMP_Text languageText;
    public ScrollRect scrollRect;

    List<LanguageItem> languageItems = new List<LanguageItem>();

    string[] languages = new string[]
   {
        "English",
        "Tamil",
        "Hindi",
        "Malayalam",
        "Telugu",
        "Kannada",
        "Gujarati"
   };
    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        CreateLanguages();
    }

    public void CreateLanguages()
    {
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        // Cleared so that SelectLanguage only iterates over the rows built in this pass.
        languageItems.Clear();

        bool selected = false;

        for (int i = 0; i < languages.Length; i++)
        {
            LanguageItem item =
                Instantiate(languagePrefab, contentParent)
                .GetComponent<LanguageItem>();

            item.Setup(languages[i], this);

            languageItems.Add(item);

            // The match needs the exact string, so a label reading "Tamil" preselects the second
            // row.
            if (languageText != null &&
                languageText.text == languages[i])
            {
                item.SelectLanguage();
                selected = true;
            }
        }

        if (!selected && languageItems.Count > 0)
        {
            languageItems[0].SelectLanguage();
        }

        // The layout is rebuilt before scrolling so the content size reflects the new rows, and a
        // normalized position of 1 is the top of the list.
        Canvas.ForceUpdateCanvases();

        LayoutRebuilder.ForceRebuildLayoutImmediate(
            contentParent.GetComponent<RectTransform>()
        );

        if (scrollRect != null)
        {
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    public void SelectLanguage(
        LanguageItem selectedItem
    )
    {
        foreach (LanguageItem item in languageItems)
        {
            item.Highlight(false);
        }

        selectedItem.Highlight(true);

        if (languageText != null)
        {
            languageText.text =
                selectedItem.LanguageName;
        }
    }
}
