/*
 * Asks MatchStatusAPI for the match status each time this object is enabled.
 */
using UnityEngine;

public class WaitingScreenScript : MonoBehaviour
{
    void OnEnable()
    {
        MatchStatusAPI.Instance.APIforGetMatchStatus();
    }
}
