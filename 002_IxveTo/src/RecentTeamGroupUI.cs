using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecentTeamGroupUI : MonoBehaviour
{
    /// <summary>
    /// Player entries for this card are created as children of this transform.
    /// </summary>
    public Transform playersParent;  // Parent for players inside this recent-team card
}
