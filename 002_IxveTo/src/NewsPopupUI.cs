using UnityEngine;

/// <summary>
/// The popup that holds a news item's page on the dashboard; the dashboard looks it up before it
/// opens a news link.
/// </summary>
public class NewsPopupUI : MonoBehaviour
{
}
