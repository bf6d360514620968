/*
 * One row of the time zone list. It stores its zone string, shows it in the text on its second
 * child, and forwards button clicks to the owning controller, which toggles the first child as a
 * highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimeZoneItem : MonoBehaviour
{
    public TMP_Text timeZoneText;
    private TimeZonePopupController controller;

    public string timeZone
    {
        get;
        private set;
    }

    public void Setup(
        string Time_Zone,
        TimeZonePopupController popupController
    )
    {
        timeZone = Time_Zone;
        controller = popupController;

        transform
            .GetChild(1)
            .GetComponent<TMP_Text>()
            .text = Time_Zone;

        // Old listeners are removed first so that calling Setup again does not fire the selection
        // more than once per click.
        GetComponent<Button>()
            .onClick.RemoveAllListeners();

        GetComponent<Button>()
            .onClick.AddListener(
                delegate
                {
                    SelectTimeZone();
                }
            );
    }

    public void SelectTimeZone()
    {
        controller.SelectTimeZone(this);
    }

    public void Highlight(bool status)
    {
        transform
            .GetChild(0)
            .gameObject
            .SetActive(status);
    }
}
