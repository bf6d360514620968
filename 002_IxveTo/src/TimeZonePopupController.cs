/*
 * Rebuilds a scroll list of time zone rows from a fixed array each time the object is enabled,
 * keeping one row highlighted and its zone shown in a label. Rows call back into SelectTimeZone
 * when clicked or preselected. The label's text therefore both picks the initial row and receives
 * the later choice.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TimeZonePopupController : MonoBehaviour
{
    public static TimeZonePopupController Instance;

    [Header("Popup")]
    public Transform contentParent;
    public GameObject timeZonePrefab;

    [Header("Selected Language Text")]
    public TMP_Text timeZoneText;
    public ScrollRect scrollRect;

    List<TimeZoneItem> timeZoneItems = new List<TimeZoneItem>();

    string[] timeZones = new string[]
   {
        "(GMT +05:30) India Standard Time",
        "(GMT -08:00) Pacific Standard Time",
        "(GMT +00:00) Greenwich Mean Time",
        "(GMT +01:00) Central European Time",
        "(GMT +08:00) China Standard Time",
        "(GMT +09:00) Japan Standard Time",
        "(GMT +07:00) Indochina Time"
   };
    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        CreateTimeZone();
    }

    public void CreateTimeZone()
    {
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        // Emptied so that SelectTimeZone only unhighlights the rows created in this pass.
        timeZoneItems.Clear();

        bool selected = false;

        for (int i = 0; i < timeZones.Length; i++)
        {
            TimeZoneItem item =
                Instantiate(timeZonePrefab, contentParent)
                .GetComponent<TimeZoneItem>();

            item.Setup(timeZones[i], this);

            timeZoneItems.Add(item);

            // When the label reads "(GMT +00:00) Greenwich Mean Time", the third row is selected
            // through its controller. Any text that does not match exactly falls to the check
            // below, which picks India Standard Time.
            if (timeZoneText != null &&
                timeZoneText.text == timeZones[i])
            {
                item.SelectTimeZone();
                selected = true;
            }
        }

        if (!selected && timeZoneItems.Count > 0)
        {
            timeZoneItems[0].SelectTimeZone();
        }

        Canvas.ForceUpdateCanvases();

        LayoutRebuilder.ForceRebuildLayoutImmediate(
            contentParent.GetComponent<RectTransform>()
        );

        if (scrollRect != null)
        {
            // A value of 1 scrolls to the top, and the forced layout rebuild above makes the
            // content height current first.
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    public void SelectTimeZone(
        TimeZoneItem selectedItem
    )
    {
        // Every listed row is unhighlighted first, so only the chosen row stays highlighted.
        foreach (TimeZoneItem item in timeZoneItems)
        {
            item.Highlight(false);
        }

        selectedItem.Highlight(true);

        if (timeZoneText != null)
        {
            timeZoneText.text =
                selectedItem.timeZone;
        }
    }
}
