/*
 * One language row in a popup: Setup stores the name and owning controller, writes the name into
 * child 1's text and binds the row's Button to pass the row to the controller, and Highlight
 * toggles child 0 as its selection marker.
 */
using TMPro;
using UnityEngine;

public class LanguageItem : MonoBehaviour
{
    public string LanguageName { get; private set; }
    public TMP_Text languageNameText;
    private LanguagePopupController controller;

    public void Setup(string languageName , LanguagePopupController popupController)
    {
        LanguageName = languageName;
        controller = popupController;
        gameObject.transform.GetChild(1).GetComponent<TMP_Text>().text = languageName;

        gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
        gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(SelectLanguage);
    }

    public void SelectLanguage()
    {
        controller.SelectLanguage(this);
    }

    public void Highlight(bool status)
    {
        gameObject.transform.GetChild(0).gameObject.SetActive(status);
    }
}
