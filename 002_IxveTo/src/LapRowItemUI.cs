/*
 * Holds one lap row's lap number, time and delta texts and its best-lap star image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LapRowItemUI : MonoBehaviour
{
    [SerializeField] public TMP_Text lapText;

    [SerializeField] public TMP_Text timeText;

    [SerializeField] public TMP_Text deltaText;

    [SerializeField] public Image starImage;
}
