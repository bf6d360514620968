/*
 * Holds the references for a stage list entry, and SetSelected swaps its background between the
 * selected and normal sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StagePrefabUI : MonoBehaviour
{
    public TextMeshProUGUI stageNameText;
    public Button button;
    public Image backgroundImage;

    public Sprite selectedSprite;
    public Sprite normalSprite;

    public void SetSelected(bool isSelected)
    {
        backgroundImage.sprite = isSelected ? selectedSprite : normalSprite;
    }
}
