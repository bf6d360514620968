using TMPro;
using UnityEngine;

/// <summary>
/// Shows the LocalizationManager text for its key on the text component beside it, in the
/// language's font, each time it is enabled and whenever the language is loaded again.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public string key;

    void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        if (LocalizationManager.Instance == null || string.IsNullOrEmpty(key)) return;

        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        if (text == null) return;

        LocalizationManager.Instance.ApplyCorrectFont(text);
        text.text = LocalizationManager.Instance.GetText(key);
    }
}
