/*
 * Opens a fixed mailto address when a click on this TextMeshPro text lands on a link whose ID is
 * "email". FindIntersectingLink returns -1 for clicks outside any link, and those clicks are
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMPEmailLinkHandler : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI tmp;

    void Awake()
    {
        tmp = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(tmp, eventData.position, eventData.pressEventCamera);

        if (linkIndex == -1)
            return;

        TMP_LinkInfo linkInfo = tmp.textInfo.linkInfo[linkIndex];

        if (linkInfo.GetLinkID() == "email")
        { 
            Application.OpenURL("mailto:admin@support.example");
        }
    }
}
