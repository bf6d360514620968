/*
 * Holds a list item's label, button and background image; SetSelected swaps the background between
 * the selected and normal sprites.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GroupPrefabUI : MonoBehaviour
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
